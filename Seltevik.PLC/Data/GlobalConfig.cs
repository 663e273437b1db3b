namespace Seltevik.PLC.Data;

public static class GlobalConfig
{
    // Global defines for bending machine software configuration
    public const int BENDING_MAX_AXIS = 5; // Max. number of bending axes
    public const int BENDING_TABLE_SIZE = 600; // Max. number of bending positions

    // Global defines for gripper software configuration
    public const int NUMBER_OF_GRIPPERS = 10; // Max. number of grippers

    // Commands defines
    public const int MAX_COMMAND = 10;
    public const int MAX_PP_COMMAND = 1000;

    public const int MAX_INT_PARAM = 4;
    public const int MAX_BOOL_PARAM = 4;
    /// <summary>
    /// Parameter slots per kind are 4 ints, 4 bools and 12 reals.
    /// </summary>
    public const int MAX_REAL_PARAM = 12;

    // Scope defines
    public const int MAX_SCOPE_TABLE_SAMPLES = 100;
    public const int MAX_SCOPE_TABLES = 10;
    public const int MAX_SCOPE_VALUES = 13;

    // System level
    public const int BENDING_MAX_TABLES = 2; // Max. Number of used bend tables
    
    /// <summary>
    /// This is a const, so its value is copied into calling assemblies at compile time, and they
    /// must be rebuilt to see a change.
    /// </summary>
    public const string PLC_VERSION = "1.53";
}
