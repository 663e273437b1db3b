/*
 * Contract for parts that receive notice of a changed simulation value; implementations check its
 * Componente.
 */
namespace Seltevik.Simulation.Controller
{
    public interface IComponentConsumer
    {
        void ValueChanged(ValueObject value);
    }
}
