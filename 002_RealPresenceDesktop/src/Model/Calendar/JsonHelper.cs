/*
 * Turns a calendar JSON reply into a list of CalendarInfoItem meetings. Parse deserializes the
 * whole text with DataContractJsonSerializer into CalendarJsonObject, and only when its result
 * field reads success does it hand each entry to Convert. Convert copies the plain fields and
 * picks a passcode. It then builds three dial values from the entry's vmrOptions through
 * ConvertVMR, ConvertDialStringForCCE and ConvertDialStringForNormal, passing the chosen passcode
 * to the last. Any exception in that chain is logged and swallowed by Parse, so callers get a list
 * back, possibly empty or cut short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Calendar
{
    public class JsonHelper
    {
        /// <summary>
        /// Returns the meetings found in calendarJson. A null string, malformed JSON, a missing
        /// result field or a result other than success all yield an empty list rather than an
        /// exception.
        /// </summary>
        public static List<CalendarInfoItem> Parse(String calendarJson)
        {
            LogManager.DebugMethodEnter();
            List<CalendarInfoItem> result = new List<CalendarInfoItem>();

            try
            {
                // The text is encoded as UTF-8 bytes because the serializer reads from a stream,
                // not from a string.
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(calendarJson)))
                {
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(CalendarJsonObject));
                    CalendarJsonObject calendarJsonObject = (CalendarJsonObject)jsonSerializer.ReadObject(stream);

                    // The comparison ignores case, so SUCCESS or Success are accepted as well.
                    if (calendarJsonObject.result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // If one entry throws during Convert, the loop stops and the catch below
                        // returns the entries already converted, so the list can be partial rather
                        // than empty.
                        foreach (CalerdarJsonItem item in calendarJsonObject.items)
                        {
                            CalendarInfoItem convertedItem = Convert(item);
                            if (convertedItem != null)
                                result.Add(convertedItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }

            LogManager.DebugMethodExit();

            return result;
        }

        /// <summary>
        /// Maps one JSON entry to a CalendarInfoItem. It reads organizer and vmrOptions without
        /// null checks, so an entry lacking either throws, and Parse's catch handles it.
        /// </summary>
        private static CalendarInfoItem Convert(CalerdarJsonItem item)
        {
            CalendarInfoItem calendarItem = new CalendarInfoItem();
            calendarItem.Location = item.location;
            calendarItem.OrganizerName = item.organizer.name;
            calendarItem.VMRCode = string.Empty;
            calendarItem.StartTime = item.start;
            calendarItem.EndTime = item.end;
            calendarItem.MeetingName = item.subject;
            // The chair passcode wins over the meeting passcode, and with neither present the
            // passcode is an empty string, never null; for example an empty chairPasscode and a
            // meetingPasscode of 42 give 42.
            if (!string.IsNullOrEmpty(item.vmrOptions.chairPasscode))
                calendarItem.PassCode = item.vmrOptions.chairPasscode;
            else
            {
                if (!string.IsNullOrEmpty(item.vmrOptions.meetingPasscode))
                    calendarItem.PassCode = item.vmrOptions.meetingPasscode;
                else
                    calendarItem.PassCode = string.Empty;
            }

            calendarItem.VMRCode = ConvertVMR(item);
            calendarItem.DialStringForCCE = ConvertDialStringForCCE(item);
            // The normal dial string needs the passcode, so it is built only after PassCode has
            // been settled above.
            calendarItem.DialStringForNormal = ConvertDialStringForNormal(item, calendarItem.PassCode);

            return calendarItem;
        }

        /// <summary>
        /// Builds the dial string used for CCE. For a signalling prefix of sip, h323 or tel in any
        /// case, it is dialinPrefix followed by vmr, without the signalling prefix, the passcode or
        /// either postfix. For any other prefix, or none, it is the raw vmr, which may be null.
        /// Example: prefix h323, dialinPrefix 9 and vmr 1234 give 91234.
        /// </summary>
        private static string ConvertDialStringForCCE(CalerdarJsonItem item)
        {
            string dialString = string.Empty;

            if (!string.IsNullOrEmpty(item.vmrOptions.signallingPrefix))
            {
                if (item.vmrOptions.signallingPrefix.Equals("sip", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;
                }
                else if (item.vmrOptions.signallingPrefix.Equals("h323", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;
                }
                else if (item.vmrOptions.signallingPrefix.Equals("tel", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;
                }
                else
                {
                    dialString = item.vmrOptions.vmr;
                }
            }
            else
            {
                dialString = item.vmrOptions.vmr;
            }

            return dialString;
        }

        /// <summary>
        /// Builds the full dial string for a normal call. For sip and h323 it joins the signalling
        /// prefix, a colon, dialinPrefix, vmr, the marked passcode, dialinPostfix and
        /// signallingPostfix, skipping empty parts. Tel leaves out the passcode and
        /// signallingPostfix. Any other prefix, or none, returns the raw vmr.
        /// </summary>
        private static string ConvertDialStringForNormal(CalerdarJsonItem item, string passCode)
        {
            string dialString = string.Empty;

            if (!string.IsNullOrEmpty(item.vmrOptions.signallingPrefix))
            {
                string pass;
                if (item.vmrOptions.signallingPrefix.Equals("sip", StringComparison.InvariantCultureIgnoreCase))
                {
                    pass = string.Empty;
                    if (!string.IsNullOrEmpty(passCode))
                        pass = "**" + passCode;

                    if (!string.IsNullOrEmpty(item.vmrOptions.signallingPrefix))
                    {
                        // The prefix is copied as received, so a prefix sent as SIP stays upper
                        // case in the result, as in SIP:1234.
                        dialString = item.vmrOptions.signallingPrefix;
                        if (item.vmrOptions.signallingPrefix.IndexOf(":") == -1)
                            dialString += ":";
                    }

                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;

                    // For sip, as for h323, the passcode follows the vmr, before a domain postfix.
                    if (!string.IsNullOrEmpty(pass))
                        dialString += pass;

                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPostfix))
                        dialString += item.vmrOptions.dialinPostfix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.signallingPostfix))
                        dialString += item.vmrOptions.signallingPostfix;

                }
                else if (item.vmrOptions.signallingPrefix.Equals("h323", StringComparison.InvariantCultureIgnoreCase))
                {
                    pass = string.Empty;
                    if (!string.IsNullOrEmpty(passCode))
                        pass = "##" + passCode;
                    if (!string.IsNullOrEmpty(item.vmrOptions.signallingPrefix))
                    {
                        dialString = item.vmrOptions.signallingPrefix;
                        if (item.vmrOptions.signallingPrefix.IndexOf(":") == -1)
                            dialString += ":";
                    }
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;
                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;
                    if (!string.IsNullOrEmpty(pass))
                        dialString += pass;
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPostfix))
                        dialString += item.vmrOptions.dialinPostfix;
                    if (!string.IsNullOrEmpty(item.vmrOptions.signallingPostfix))
                        dialString += item.vmrOptions.signallingPostfix;
                }
                else if (item.vmrOptions.signallingPrefix.Equals("tel", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Tel never carries a passcode or signallingPostfix. Example: prefix tel, vmr
                    // 1234 and dialinPostfix ;ext give tel:1234;ext.
                    if (!string.IsNullOrEmpty(item.vmrOptions.signallingPrefix))
                    {
                        dialString = item.vmrOptions.signallingPrefix;
                        if (item.vmrOptions.signallingPrefix.IndexOf(":") == -1)
                            dialString += ":";
                    }
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;
                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPostfix))
                        dialString += item.vmrOptions.dialinPostfix;
                }
                else
                {
                    dialString = item.vmrOptions.vmr;
                }
            }
            else
            {
                dialString = item.vmrOptions.vmr;
            }

            return dialString;
        }

        private static string ConvertVMR(CalerdarJsonItem item)
        {
            string dialString = string.Empty;

            if (!string.IsNullOrEmpty(item.vmrOptions.signallingPrefix))
            {
                if (item.vmrOptions.signallingPrefix.Equals("sip", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;

                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPostfix))
                        dialString += item.vmrOptions.dialinPostfix;
                }
                else if (item.vmrOptions.signallingPrefix.Equals("h323", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;

                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPostfix))
                        dialString += item.vmrOptions.dialinPostfix;
                }
                else if (item.vmrOptions.signallingPrefix.Equals("tel", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPrefix))
                        dialString += item.vmrOptions.dialinPrefix;

                    if (!string.IsNullOrEmpty(item.vmrOptions.vmr))
                        dialString += item.vmrOptions.vmr;

                    if (!string.IsNullOrEmpty(item.vmrOptions.dialinPostfix))
                        dialString += item.vmrOptions.dialinPostfix;
                }
                else
                {
                    dialString = item.vmrOptions.vmr;
                }
            }
            else
            {
                dialString = item.vmrOptions.vmr;
            }

            return dialString;
        }
    }
}
