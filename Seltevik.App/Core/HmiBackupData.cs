/*
 * Pairs a machine configuration with the local time it was wrapped, as text like yyyy.MM.dd
 * HH:mm:ss, for backups.
 */
using System;
using Seltevik.Core.Data;
using Seltevik.Config;
using Seltevik.Config.Config;

namespace Seltevik.App.Core
{
    public class HmiBackupData : ModelBase
    {
        public MachineConfigData MachineConfigData { get; private set; }
        /// <summary>
        /// Filled in when the object is created. The setter lets a reader overwrite it with a
        /// stored value.
        /// </summary>
        public string Created { get; set; } = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");

        public HmiBackupData(MachineConfigData data)
        {
            MachineConfigData = data;
        }
    }
}
