/*
 * Keys of sequence step properties; only the hem type is defined.
 */
namespace Seltevik.App.Core.Properties
{
    public enum SequenceStepProperty
    {
        eHemType = 0
    }
}
