/*
 * Shows the world time to anyone and lets developers change it. Players who are not developers,
 * and calls without arguments, only get the current time string. For developers, "set" parses a
 * clock time, "add" advances world seconds, and "setspeed" changes the day-night cycle speed. Each
 * subcommand checks its argument and replies with an error or a confirmation.
 */
using UnityEngine;

[ChatCommand("time", "Have a look at the time", EServerRank.User)]
public class TimeChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    { 
        // The rank check comes first, so a non-developer sending "set 1200" only sees the time.
        if (GameVars.Account.getRank(CurPlayer) != EServerRank.Developer || args.Length == 0)
        {
            SendResponse("Time: " + DayNightCycle.Instance.getTimeAsString());
            return;
        }

        switch (args[0])
        {
            case "set":
                if (args.Length < 2)
                { SendErrorResponse("Use the format /{0} set [time]!", CurCommand); break; }

                bool isTimeValid = false;
                int hour = 0;
                int minutes = 0;
                // Any colon selects the "hours:minutes" form, and it must split into exactly two
                // integer parts.
                if (args[1].IndexOf(':') >= 0)
                {
                    string[] timeStamp = args[1].Split(':');
                    if ( 
                        timeStamp.Length == 2    // something like "11:21"
                        && int.TryParse(timeStamp[0], out hour)
                        && int.TryParse(timeStamp[1], out minutes) 
                        && hour >= 0 && hour <= 99 && minutes >= 0 && hour <= 99
                        )
                    {
                        isTimeValid = true;
                    }
                }
                else  // something like "1235"
                {
                    int time;
                    // A plain number from 0 to 9999 is read as HHMM. Values of 100 or more split
                    // into hundreds and remainder, e.g. 1235 becomes 12:35 and 930 becomes 9:30.
                    // Smaller values are whole hours, so 7 becomes 7:00.
                    if (int.TryParse(args[1], out time) && time >= 0 && time <= 9999)
                    {
                        isTimeValid = true;
                        hour = time >= 100 ? time / 100 : time;
                        minutes = time >= 100 ? time % 100 : 0;
                    }
                }
                // The parse only bounds values to two digits. Real clock limits come after: hour
                // 0-23, minutes 0-59.
                if (!isTimeValid)
                { SendErrorResponse("Invalid time parameter!");}  
                else if (hour >= 24)
                { SendErrorResponse("The hour parameter cannot be greater than 23"); }
                else if (minutes >= 60)
                { SendErrorResponse("The minutes parameter cannot be greater than 59!"); }
                else
                {
                    DayNightCycle.Instance.setTime(hour, minutes);
                    SendResponse("Set time to {0}!", DayNightCycle.Instance.getTimeAsString());
                } 
                break;
            case "add":
                if (args.Length < 2)
                { SendErrorResponse("Use the format /{0} add [seconds]!", CurCommand); break; }
                float addValue;
                // Only a value greater than zero is accepted, so time cannot be moved backwards.
                if (!float.TryParse(args[1], out addValue))
                { SendErrorResponse("Invalid factor paramter!"); }
                else if (addValue <= 0f)
                { SendErrorResponse("Factor needs to be positive!"); }
                else
                {
                    TalDoriaWorldGen.addWorldSeconds(addValue);
                    SendResponse("Added {0} seconds to the current world time!", addValue);
                }
                break;
            case "setspeed":
                if (args.Length < 2)
                { SendErrorResponse("Use the format /{0} setspeed [factor]!",  CurCommand); break; }
                float value;
                if (!float.TryParse(args[1], out value))
                { SendErrorResponse("Invalid factor paramter!"); break; }
                // Speed 0 and 99 are both accepted.
                if (value < 0f || value > 99f)
                { SendErrorResponse("Factor needs to be between 0 and 99!"); break; }
                DayNightCycle.Instance.setCycleSpeed(value);
                // The reply reads the speed back from the cycle instead of echoing the input.
                SendResponse("Set day and night cycle speed factor to {0}!", DayNightCycle.Instance.CycleSpeed);
                break;
            default:
				SendErrorResponse("Unknown subcommand {0}!", args[0]);
                break;
        }
    }
}
