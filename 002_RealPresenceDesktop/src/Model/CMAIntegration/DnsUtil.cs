/*
 * Resolves a DNS SRV name to one host and port by calling the Windows DNS client through P/Invoke.
 * GetSRVRecord runs the query, walks the native record list by following each record's next
 * pointer, keeps the preferred record, and frees the list before it returns. Callers need only the
 * int result: 0 means address and port were filled in.
 */
using System;
using System.Runtime.InteropServices;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.CMAIntegration
{
    /// <summary>
    /// DNS service (SRV) record lookup through the Windows DNS client (dnsapi.dll).
    /// </summary>
    internal static class DnsUtil
    {
        private const ushort DNS_TYPE_SRV = 0x0021;
        private const uint DNS_QUERY_STANDARD = 0x00000000;
        /// <summary>
        /// Free type passed to DnsRecordListFree so the whole chain of records is released in one
        /// call.
        /// </summary>
        private const int DnsFreeRecordList = 1;

        [DllImport("dnsapi.dll", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int DnsQuery(string name, ushort type, uint options, IntPtr extra, out IntPtr queryResults, IntPtr reserved);

        [DllImport("dnsapi.dll", EntryPoint = "DnsRecordListFree", SetLastError = true)]
        private static extern void DnsRecordListFree(IntPtr recordList, int freeType);

        /// <summary>
        /// Mirrors the native record header followed by the SRV data; field order and sizes must
        /// match it exactly, or PtrToStructure reads the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DnsSrvRecord
        {
            public IntPtr pNext;
            public IntPtr pName;
            public ushort wType;
            public ushort wDataLength;
            public uint flags;
            public uint dwTtl;
            public uint dwReserved;
            public IntPtr pNameTarget;
            public ushort wPriority;
            public ushort wWeight;
            public ushort wPort;
            public ushort Pad;
        }

        /// <summary>
        /// Looks up the SRV records of queryName and returns the target of the preferred one: the
        /// lowest priority, and among those the highest weight. A target without a dot is taken as
        /// a host of the given domain. Returns 0 on success; otherwise the DNS error code (or -1
        /// when no usable record came back), with an empty address and port -1.
        /// </summary>
        public static int GetSRVRecord(string queryName, string domain, out string address, out int port)
        {
            // The outputs are set first, so every early return leaves an empty address and port
            // -1.
            address = string.Empty;
            port = -1;

            IntPtr results = IntPtr.Zero;
            int status;
            try
            {
                status = DnsQuery(queryName, DNS_TYPE_SRV, DNS_QUERY_STANDARD, IntPtr.Zero, out results, IntPtr.Zero);
            }
            catch (Exception e)
            {
                // A failed call into dnsapi.dll is logged and reported as -1, the same code as
                // finding no usable record.
                LogManager.Error("DnsUtil::GetSRVRecord query of {0} failed: {1}", queryName, e.Message);
                return -1;
            }

            // A nonzero status is handed back unchanged, so the caller sees the DNS error code.
            if (status != 0)
            {
                LogManager.Debug("DnsUtil::GetSRVRecord no record for {0}, code {1}", queryName, status);
                return status;
            }

            try
            {
                bool found = false;
                ushort bestPriority = ushort.MaxValue;
                ushort bestWeight = 0;
                string bestTarget = null;
                ushort bestPort = 0;

                for (IntPtr current = results; current != IntPtr.Zero; )
                {
                    DnsSrvRecord record = (DnsSrvRecord)Marshal.PtrToStructure(current, typeof(DnsSrvRecord));
                    // The list may mix record types, so only SRV records that have a target are
                    // considered.
                    if (record.wType == DNS_TYPE_SRV && record.pNameTarget != IntPtr.Zero)
                    {
                        // Example: records (priority 10, weight 5), (10, 20) and (20, 100) pick
                        // the second, since the lower priority wins first and the higher weight
                        // breaks ties. With equal priority and weight, the earlier record stays.
                        if (!found || record.wPriority < bestPriority || (record.wPriority == bestPriority && record.wWeight > bestWeight))
                        {
                            found = true;
                            bestPriority = record.wPriority;
                            bestWeight = record.wWeight;
                            bestTarget = Marshal.PtrToStringUni(record.pNameTarget);
                            bestPort = record.wPort;
                        }
                    }
                    current = record.pNext;
                }

                if (!found || string.IsNullOrEmpty(bestTarget))
                {
                    return -1;
                }

                // The trailing root dot is removed, so "host." becomes "host". Having no dot, it
                // then becomes "host." plus the domain.
                bestTarget = bestTarget.TrimEnd('.');
                if (bestTarget.IndexOf('.') < 0 && !string.IsNullOrEmpty(domain))
                {
                    bestTarget = bestTarget + "." + domain;
                }

                address = bestTarget;
                port = bestPort;
                return 0;
            }
            finally
            {
                // Runs on every path after a successful query, including the -1 return, so the
                // native list is always released.
                DnsRecordListFree(results, DnsFreeRecordList);
            }
        }
    }
}
