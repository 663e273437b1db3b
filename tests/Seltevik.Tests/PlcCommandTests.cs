/*
 * These tests check how PLC commands are built, both from a text line through
 * CommandParser.EvaluateCommand and through the command constructors. They verify the CommandID
 * and where each argument lands in the PlcCommand: reals go into rParam, shorts into iParam and
 * bools into bParam, with unused slots left at zero. They also check that Clone and repeated
 * parsing give independent commands with a different Magic, and which inputs are rejected with
 * which exception type.
 */
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;

namespace Seltevik.Tests;

public class PlcCommandTests
{
    // Job 1: a command line becomes a command
    [Fact]
    public void ParserBuildsClampingCloseAndRejectsInvalidLines()
    {
        var parser = new CommandParser();

        // "10.5" and "80" become the first two entries of rParam, in the order they appear in the
        // line.
        Command cmd = parser.EvaluateCommand("clamping.Close 10.5 80");

        Assert.IsType<CommandClampingClose>(cmd);
        Assert.Equal(CommandID.clamping_close, cmd.PlcCommand.ID);
        Assert.Equal(10.5, cmd.PlcCommand.rParam[0]);
        Assert.Equal(80, cmd.PlcCommand.rParam[1]);

        // The three lines cover an unknown component, an unknown command name and a non-numeric
        // argument. Assert.Throws matches the exact type, so each must throw Exception itself, not
        // a subclass.
        foreach (string line in new[] { "press.Close 10.5 80", "clamping.Shut 10.5 80", "clamping.Close ten 80" })
        {
            var ex = Assert.Throws<Exception>(() => parser.EvaluateCommand(line));
            Assert.StartsWith("Ungültiges Kommando", ex.Message);
        }
    }

    // Job 2: commands built in code as the App's command factory does
    [Fact]
    public void CommandsBuiltInCodeCarryIdAndParameters()
    {
        var move = new CommandGripperMove(100, 200, new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
        Assert.Equal(CommandID.gripper_move, move.ID);
        // The constructor adds the first argument to every one of the ten offsets (0+100 … 9+100
        // gives 100 … 109), then appends 200, and leaves a trailing 0, for twelve reals in all.
        Assert.Equal(new double[] { 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 200, 0 }, move.PlcCommand.rParam);

        var bend = new CommandBendingMoveC(1, 150, 80);
        Assert.Equal(CommandID.bending_move_bend, bend.ID);
        Assert.Equal(1, bend.PlcCommand.iParam[0]);
        Assert.Equal(150, bend.PlcCommand.rParam[0]);
        Assert.Equal(80, bend.PlcCommand.rParam[1]);

        var table = new CommandHMITable(1, 10, 1.5, 2.5, BendPathType.SmartHem);
        Assert.Equal(CommandID.hmi_table, table.PlcCommand.ID);
        // iParam holds four shorts: the first argument, then the path type cast to short, with the
        // last two slots left at 0.
        Assert.Equal(new short[] { 1, (short)BendPathType.SmartHem, 0, 0 }, table.PlcCommand.iParam);
        Assert.Equal(new double[] { 10, 1.5, 2.5 }, table.PlcCommand.rParam.Take(3));

        var counter = new CommandSetCounter(1, 7);
        Assert.Equal(CommandID.set_counter, counter.ID);
        // Both integer arguments go into iParam in order, and the remaining two of the four slots
        // stay 0.
        Assert.Equal(new short[] { 1, 7, 0, 0 }, counter.PlcCommand.iParam);

        var clone = (Command)move.Clone();
        // The clone gets its own Magic but the same ID and parameter values.
        Assert.NotEqual(move.PlcCommand.Magic, clone.PlcCommand.Magic);
        Assert.Equal(move.ID, clone.ID);
        Assert.Equal(move.PlcCommand.rParam, clone.PlcCommand.rParam);
        // Writing to the clone's rParam leaves the original at 100, so the clone holds its own
        // array rather than a shared one.
        clone.PlcCommand.rParam[0] = 0;
        Assert.Equal(100, move.PlcCommand.rParam[0]);
    }

    [Fact]
    public void ParametersAreConvertedToTheirRequiredTypeAndStoredByType()
    {
        // int given for a double, bool into the bool array, missing message filled with 0
        var clamp = new CommandClampingMove(120, 70);
        // The int arguments 120 and 70 are stored as doubles in rParam.
        Assert.Equal(new double[] { 120, 70 }, clamp.PlcCommand.rParam.Take(2));

        var enable = new CommandGripperEnable(true);
        Assert.True(enable.PlcCommand.bParam[0]);

        var action = new CommandHMIUserAction(3);
        Assert.Equal(new short[] { 3, 0, 0, 0 }, action.PlcCommand.iParam);

        // strings have no place in the PLC command: the reals after them move up
        var moveC = new CommandBendingMoveC(1, 10.0, "steel", "100", 0.5);
        Assert.Equal(1, moveC.PlcCommand.iParam[0]);
        // The string arguments "steel" and "100" are skipped even though "100" looks numeric, so
        // 0.5 moves up to slot 1 and slot 2 stays 0.
        Assert.Equal(new double[] { 10.0, 0.5, 0 }, moveC.PlcCommand.rParam.Take(3));

        // parameter text is read with a dot as decimal separator
        var parsed = new CommandParser().EvaluateCommand("Table.move 12.25");
        Assert.Equal(12.25, parsed.PlcCommand.rParam[0]);
    }

    [Fact]
    public void ParserHandsOutFreshCommandsAndChecksTheParameterCount()
    {
        var parser = new CommandParser();
        // Parsed values are stored as given: "1" lands in rParam[0] unchanged, unlike the
        // constructor in the other test, which adds the base value to each offset.
        Command first = parser.EvaluateCommand("gripper.move 1 2 3 4 5 6 7 8 9 10 100");
        Command second = parser.EvaluateCommand("gripper.move 5 5 5 5 5 5 5 5 5 5 50");

        // Each parse returns a new command, and the second parse does not overwrite the first
        // command's values.
        Assert.NotEqual(first.PlcCommand.Magic, second.PlcCommand.Magic);
        Assert.Equal(1, first.PlcCommand.rParam[0]);
        Assert.Equal(5, second.PlcCommand.rParam[0]);

        var cmd = new CommandTableMove();
        // Table.move takes one value here: two values give an ArgumentException, and non-numeric
        // text gives a FormatException.
        Assert.Throws<ArgumentException>(() => cmd.ParseCommandParam("1 2"));
        Assert.Throws<FormatException>(() => cmd.ParseCommandParam("far"));
        // Too few arguments through the parser surface as a plain Exception rather than the
        // ArgumentException that ParseCommandParam throws.
        Assert.Throws<Exception>(() => parser.EvaluateCommand("clamping.Close 10.5"));
    }
}
