// The example host: it does the host's part and no more. It takes the agent, calls it through
// IBatteryInformation / IBatteryManagement (and the agent's own calls for overnight charging) and
// prints each answer as XML.
using System;
using System.Xml.Serialization;
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.Modern.Plugins.IdeaNotebookPlugin;
using IdeaNotebookAddin;

class Program
{
    /// <summary>
    /// This text goes to standard error when the command is missing or unknown.
    /// </summary>
    const string Usage = "commands: capability | info | status | chargemode [Normal|Express|Storage] | tempmode | restore"
        + " | nightcharge [Enable|Disable] | restore-nightcharge";

    static int Main(string[] args)
    {
        BatteryAgent agent = BatteryAgent.GetInstance();
        // One agent object is viewed through both interfaces because each declares its own
        // GetCapability. The interface a call goes through selects which one runs.
        IBatteryInformation information = agent;
        IBatteryManagement management = agent;
        // With no arguments the command is empty, falls to the default branch, prints usage and
        // exits with 1. A missing second argument leaves mode null, which turns the set commands
        // into reads.
        string command = args.Length > 0 ? args[0] : string.Empty;
        string mode = args.Length > 1 ? args[1] : null;
        try
        {
            switch (command)
            {
                case "capability":
                    Print(information.GetCapability());
                    Print(management.GetCapability());
                    break;
                case "info":
                    Print(information.GetBatteryInformation());
                    break;
                case "status":
                    Print(management.GetBatteryStatus());
                    break;
                case "chargemode":
                    // Enum.Parse is case-sensitive and throws on an unknown name, so such input is
                    // reported by the catch below. A numeric string such as "3" is accepted as
                    // that raw value and left for the agent to check.
                    Print(mode == null ? management.GetBatteryChargeMode()
                        : management.SetBatteryChargeMode(new BatteryMgmtRequest { BatteryChargeMode = Enum.Parse<BatteryChargeModeType>(mode) }));
                    break;
                case "tempmode":
                    Print(management.GetBatteryTemporaryMode());
                    break;
                case "restore":
                    // Restoring returns nothing, so the mode is read back afterwards to show the
                    // result.
                    management.RestoreChargeMode();
                    Print(management.GetBatteryChargeMode());
                    break;
                case "nightcharge":
                    // Night-charge calls are on neither interface and go to the agent directly.
                    Print(mode == null ? agent.GetBatteryNightChargeMode()
                        : agent.SetBatteryNightChargeMode(new BatteryMgmtRequest { BatteryNightChargeMode = Enum.Parse<BatteryNightChargeModeType>(mode) }));
                    break;
                case "restore-nightcharge":
                    agent.RestoreNightChargeMode();
                    Print(agent.GetBatteryNightChargeMode());
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 1;
            }
            return 0;
        }
        catch (Exception e)
        {
            // Any failure, including a parse error or a rejected mode, prints only its message and
            // exits with 1.
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static void Print(object answer)
    {
        // The serializer is built for the answer's runtime type, so each response class is written
        // with its own element names. A null answer would throw here, inside Main's try.
        new XmlSerializer(answer.GetType()).Serialize(Console.Out, answer);
        Console.WriteLine();
    }
}
