/*
 * Thrown by the Double and Integer Value setters for out-of-range values; SettingName tells which
 * setting failed.
 */
using System;

namespace Seltevik.Config.DataItems
{
    public class InvalidValueException : Exception
    {
        public string SettingName { get; private set; }

        public InvalidValueException(string name)
        {
            SettingName = name;
        }
    }
}
