using Seltevik.Simulation.Controller;

namespace Seltevik.Tests;

public class SimulationTests
{
    private class Consumer : IComponentConsumer
    {
        public List<ValueObject> Values { get; } = new();
        public bool Throw { get; set; }

        public void ValueChanged(ValueObject value)
        {
            Values.Add(value);
            if (Throw) throw new InvalidOperationException("consumer failed");
        }
    }

    [Fact]
    public void UpdateValueReachesEveryRegisteredConsumer()
    {
        var a = new Consumer();
        var b = new Consumer();
        SimulationController.Instance.RegisterConsumer(ActiveComponents.CutterPosition, a);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.CutterPosition, b);

        SimulationController.Instance.UpdateValue(ActiveComponents.CutterPosition, 12.5);

        foreach (var c in new[] { a, b })
        {
            var v = Assert.IsType<DoubleValue>(Assert.Single(c.Values));
            Assert.Equal(ActiveComponents.CutterPosition, v.Componente);
            Assert.Equal(12.5, v.Value);
        }
        SimulationController.Instance.UnregisterCosnumer(a);
        SimulationController.Instance.UnregisterCosnumer(b);
    }

    [Fact]
    public void ValueBusKeepsComponentsApartAndSurvivesFailingConsumers()
    {
        var failing = new Consumer { Throw = true };
        var gripper = new Consumer();
        var other = new Consumer();
        SimulationController.Instance.RegisterConsumer(ActiveComponents.OpenGripper, failing);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.OpenGripper, gripper);
        SimulationController.Instance.RegisterConsumer(ActiveComponents.TorsionMotor, other);

        // a bool value keeps its old value, and a failing consumer does not stop the next one
        SimulationController.Instance.UpdateValue(ActiveComponents.OpenGripper, true);
        var v = Assert.IsType<BooleanValue>(Assert.Single(gripper.Values));
        Assert.True(v.Value);
        Assert.False(v.OldValue);
        Assert.Empty(other.Values);

        // after unregistering nothing more arrives
        SimulationController.Instance.UnregisterCosnumer(gripper);
        SimulationController.Instance.UpdateValue(ActiveComponents.OpenGripper, false);
        Assert.Single(gripper.Values);
        Assert.Equal(2, failing.Values.Count);

        SimulationController.Instance.UnregisterCosnumer(failing);
        SimulationController.Instance.UnregisterCosnumer(other);
    }
}
