/*
 * Serves read-only HTTP GET endpoints under api/v1/public that report the machine's identity,
 * state and statistics and the active profile. Identity fields come from the PLC's machine config,
 * with fallbacks to the local machine config. Profile endpoints prefer the profile held by
 * ExecuteProfileService and otherwise use ProfileService's current profile.
 */
using System;
using System.Reflection;

using Seltevik.App.ProfileServices;
using Seltevik.App.Services;
using Seltevik.Online;
using Seltevik.PLC;

using Microsoft.AspNetCore.Mvc;

namespace Seltevik.App.WebAPI;

[ApiController]
[Route("api/v1/public")]
public class PublicControllerV1 : ControllerBase
{
    [HttpGet]
    public IActionResult GetPublicInfo()
    {
        // Built with the same fallbacks and version formatting as the identity the main window
        // sends to the online service, but without LastLogon.
        var machineIdent = new Online.Models.MachineModel();
        machineIdent.Serial = PLC.PLC.Instance.Service.Machine.MachineConfig.Serial;
        if(machineIdent.Serial == null || machineIdent.Serial == "")
            machineIdent.Serial = Config.MachineConfigService.Instance.ConfigData.General.SerialNumber;

        machineIdent.Customer = PLC.PLC.Instance.Service.Machine.MachineConfig.Customer;
        if(machineIdent.Customer == null || machineIdent.Customer == "")
            machineIdent.Customer = Config.MachineConfigService.Instance.ConfigData.General.Customer;

        machineIdent.Variant = PLC.PLC.Instance.Service.Machine.MachineConfig.Variant;
        if(machineIdent.Variant == null || machineIdent.Variant == "")
            machineIdent.Variant = Config.MachineConfigService.Instance.ConfigData.General.MachineVariant;

        machineIdent.PlcVersion = PLC.PLC.Instance.Service.Machine.MachineConfig.Version;
        machineIdent.PlcBuildDate = PLC.PLC.Instance.Service.Machine.MachineConfig.BuildDate;
        machineIdent.SafetyCRC = String.Format("0x{0:X4}", PLC.PLC.Instance.Service.Machine.MachineConfig.ProjectCRC);
        machineIdent.HmiVersion = PLC.PLC.Instance.Service.PLC_VERSION;
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        machineIdent.SoftwareVersion = version.ToString();
        // Build counts days and Revision two-second steps after the base date, e.g. Build 2 and
        // Revision 30 give two days and one minute past it.
        var buildNr = new DateTime(2000, 1, 1).Add(new TimeSpan(864000000000 * version.Build + 20000000 * version.Revision));
        machineIdent.SoftwareVersion += " (" + buildNr.ToString() + ")";

        return this.Ok(machineIdent);
    }

    [HttpGet("machine-state")]
    public IActionResult GetMachineState()
    {
        // The machine state is returned as its ToString text.
        return this.Ok(PLC.PLC.Instance.Service.Machine.MachineState.ToString());
    }

    [HttpGet("statistic")]
    public IActionResult GetStatisticData()
    {
        return this.Ok(PLC.PLC.Instance.Service.Machine.GetStatisticData());
    }

    [HttpGet("current-profile")]
    public IActionResult GetProfileName()
    {
        if(ExecuteProfileService.Default.Profile != null)
            return this.Ok(ExecuteProfileService.Default.Profile.ProfileName);
        // With no executing profile and no current profile, the response carries a null value.
        return this.Ok(ProfileService.Default.CurrentProfile?.ProfileName);
    }

    [HttpGet("current-profile-data")]
    public IActionResult GetProfileData()
    {
        if(ExecuteProfileService.Default.Profile != null)
            return this.Ok(ExecuteProfileService.Default.Profile);
        return this.Ok(ProfileService.Default.CurrentProfile);
    }
    
    [HttpGet("current-profex")]
    public IActionResult GetProfexData()
    {
        if(ExecuteProfileService.Default.Profile != null)
            return this.Ok(ExecuteProfileService.Default.Profile.Export());
        return this.Ok(ProfileService.Default.CurrentProfile?.Export());
    }
    
    [HttpGet("current-program")]
    public IActionResult GetLastProgram()
    {
        if(ExecuteProfileService.Default.Profile != null)
        {
            // The program text is read from a file named after the executing profile in C:\Temp,
            // e.g. profile Frame01 reads C:\Temp\Frame01.profilx; with no executing profile or no
            // such file, an empty 200 OK is returned.
            string filePath = $@"C:\Temp\{ExecuteProfileService.Default.Profile.ProfileName}.profilx";
            if(System.IO.File.Exists(filePath))
            {
                var progString = System.IO.File.ReadAllText(filePath); 
                return this.Ok(progString);
            }
        }
        return this.Ok();
    }
}
