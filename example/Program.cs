/*
 * Exercises the device services end to end against a simulated drive: it builds a Host from the
 * assembly holding ServiceTools, presets drive registers, connects on COM1, then runs services by
 * id, once through Run or for several cycles through Cycle. After each step it reads attributes
 * back by path, from the drive's parameter model or the system device's Environment model, and
 * prints them. The steps share the static host and drive, so later services see the values earlier
 * ones left.
 */
using System;
using System.Data;
using System.Linq;
using ATV31Drivev1ModbusDeviceServices.Common;
using DD.SysDev.Scope.ScopeInterface;
using HostFrame;

namespace Example
{
    /// <summary>
    /// The host's part: builds the host stand-in with the device services, connects the drive
    /// stand-in, runs each service by its id and prints what comes back.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Prefix of the drive's RAM parameters; callers append the parameter name and attribute,
        /// e.g. RAM + "ACC|ATB#Value".
        /// </summary>
        private const string RAM = "MDL#DeviceParameters|CFG#RAM|PRM#";
        /// <summary>
        /// Prefix of the system device's state configuration, completed with the CFG and PRM path
        /// of each published state.
        /// </summary>
        private const string STATES = "MDL#Environment|CFG#States|";
        private const ushort CMD = 8501, LFR = 8502;

        private static Host host;
        private static DriveStandIn drive;

        private static void Main()
        {
            host = new Host(typeof(ServiceTools).Assembly);
            drive = new DriveStandIn("DriveAtv312");
            drive[CMD] = 0x0100;
            drive[9001] = 50;                      // ACC
            drive[3105] = 100;                     // LSP
            drive[3104] = 450;                     // HSP
            drive[11105] = 1;                      // RRS
            drive[3006] = 1;                       // LAC
            drive[7121] = 9;                       // LFT
            drive[7200] = 9;                       // DP1
            drive[7201] = 16;                      // DP2
            // 0x0008 is the fault mask StatesSynchro tests on ETA, so when that service's reads
            // succeed it publishes FaultResetAllowed as true.
            drive[3201] = 0x0008;                  // ETA: fault
            drive[3240] = 2;                       // HMIS
            drive[3202] = 250;                     // RFR
            drive[12002] = 15;                     // SDS
            drive[3219] = 300;                     // SPD2
            drive[5242] = 512;                     // AI1R
            host.Connect("COM1", drive);

            Cycle("LifeCommunication", 1);
            // The second LifeCommunication cycle runs against a drive that is switched off; power
            // comes back before the states services run.
            drive.Powered = false;
            Print("drive", "switched off");
            Cycle("LifeCommunication", 1);
            drive.Powered = true;
            Print("drive", "switched on");

            Cycle("StatesSynchro", 2);
            Print("FaultResetAllowed", Environment(STATES + "CFG#DeviceStates|PRM#FaultResetAllowed|ATB#value"));
            Print("DriveStatus", Environment(STATES + "CFG#AdditionnalStates|CFG#StateDetection|PRM#DriveStatus|ATB#value"));

            Cycle("Monitoring", 3);
            Print("RFR, AI1R", Model(RAM + "RFR|ATB#Value") + ", " + Model(RAM + "AI1R|ATB#Value"));
            Print("CurrentFault", Environment(STATES + "CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value"));
            Print("SPD", Model("MDL#DeviceParameters|CFG#SPDConf|PRM#SPD|ATB#Value"));

            Run("UploadDevice");
            Print("ACC, LSP, HSP", Model(RAM + "ACC|ATB#Value") + ", " + Model(RAM + "LSP|ATB#Value") + ", " + Model(RAM + "HSP|ATB#Value"));
            Print("DP1_W, DP2_W", Model("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP1_W|ATB#ValueHistory") + ", " + Model("MDL#DeviceParameters|CFG#HistoryFaults|PRM#DP2_W|ATB#ValueHistory"));

            Run("RefreshConfigurationDevice");

            // The model value is changed first, then the service gets the ACC element; drive
            // register 9001 is printed to show whether it was written.
            host.DriveDevice.ParametersManager.GetAttribute(RAM + "ACC|ATB#Value").ChangeFrom(host, 70);
            Run("WriteSynchronizedParameter", host.DriveDevice.ParametersManager.GetElement(RAM + "ACC"));
            Print("drive ACC", drive[9001]);

            // DEC is changed only in the model; DownloadDevice must carry it to the drive, whose
            // register 9002 is printed afterwards.
            host.DriveDevice.ParametersManager.GetAttribute(RAM + "DEC|ATB#Value").ChangeFrom(host, 40);
            Run("DownloadDevice");
            Print("drive DEC", drive[9002]);

            Run("ConnectCommandService");
            Print("drive CMD, LFR", "0x" + drive[CMD].ToString("X4") + ", " + drive[LFR]);
            host.DriveDevice.ParametersManager.GetAttribute(RAM + "FRS|ATB#Value").ChangeFrom(host, 300);
            Cycle("CommandBackgroundService", 2);
            Print("panel FRS_ min..max", Environment("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#FRS_|ATB#MinValue")
                                         + ".." + Environment("MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#FRS_|ATB#MaxValue"));
            Print("drive LFR", drive[LFR]);
            // HSP is lowered below the FRS of 300 set above, and FRS is printed to show how the
            // model reacts.
            host.DriveDevice.ParametersManager.GetAttribute(RAM + "HSP|ATB#Value").ChangeFrom(host, 200);
            Print("FRS after HSP 200", Model(RAM + "FRS|ATB#Value"));

            Run("ReverseCommandService");
            Print("drive CMD", "0x" + drive[CMD].ToString("X4"));
            Run("ForwardCommandService");
            Print("drive CMD", "0x" + drive[CMD].ToString("X4"));
            Run("ResetCommandService");
            // Shows the last two values written to the drive; with fewer than two writes Skip gets
            // a count of zero or less and returns them all.
            Print("CMD writes", string.Join(", ", drive.Writes.Skip(drive.Writes.Count - 2).Select(w => "0x" + w.Value.ToString("X4"))));
            Run("DisconnectCommandService");
            Print("drive CMD, lock id", "0x" + drive[CMD].ToString("X4") + ", " + host.ProtocolsManager.CommandLockId);

            ScopeInterfaceAttributes scope = new ScopeInterfaceAttributes("SlowScope");
            scope.ScopeConfig.ScopeSubConfigDic["SlowScope"] = new ScopeSubConfigAttributes("SlowScope", 10, 5, 4);
            Run("DeviceStartAcquisition", scope);
            Run("DeviceStopAcquisition");

            // The table is the first element of the reply; the cast throws when it is not a
            // DataTable.
            DataTable table = (DataTable)host.Execute("GetParameterTableToPrint", "MDL#DeviceParameters|GRP#ParametersListDataSources")[0];
            Print("print columns", string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                Print("print row", string.Join(", ", row.ItemArray));
        }

        private static void Run(string serviceId, params object[] arguments)
        {
            Print(serviceId, "{" + string.Join(", ", host.Execute(serviceId, arguments)) + "}");
        }

        private static void Cycle(string serviceId, int cycles)
        {
            // Cycles are numbered from 1 in the printout, so 2 cycles print "cycle 1" and "cycle
            // 2".
            for (int i = 0; i < cycles; i++)
                Print(serviceId + " cycle " + (i + 1), "{" + string.Join(", ", host.ExecuteCycle(serviceId)) + "}");
        }

        private static string Model(string path)
        {
            return host.DriveDevice.ParametersManager.GetAttribute(path).AsString();
        }

        private static string Environment(string path)
        {
            // Environment paths live in the system device's extra data model, the same manager
            // StatesSynchro publishes into.
            return host.SystemDevice.ExtraDataParametersManager.GetAttribute(path).AsString();
        }

        private static void Print(string what, object value)
        {
            // The label is left-aligned in a 34-character column so the values line up.
            Console.WriteLine("{0,-34} {1}", what, value);
        }
    }
}
