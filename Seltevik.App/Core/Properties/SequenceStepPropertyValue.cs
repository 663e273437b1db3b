/*
 * Empty base class for step property values such as HemTypeProperty.
 */
namespace Seltevik.App.Core.Properties
{
    public class SequenceStepPropertyValue
    {
    }
}
