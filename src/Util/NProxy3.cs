/*
 * Stops any earlier helper, then serializes server, credentials, extra info, game ID and an OS
 * label to JSON and writes it zero-padded into the 512-byte userdata block. It then launches
 * rennevio-core.exe and polls the result block for a code and message. Code "0" means success; any
 * other code, or no reply within the polling window, raises TUNNEL_START_FAILED and returns false.
 * The mmf and coreProcess fields carry state between Start, IsRunning and Stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PeaRoxy.CommonLibrary;
using PeaRoxy.Windows;
using PeaRoxy.Windows.Network;
using PeaRoxy.Windows.Network.TAP;
using PeaRoxy.Windows.Network.WinAPI;

namespace GallaZa.Util
{
    public class StatusEventArgs3 : EventArgs
    {
        NProxyStatus3 status;

        public StatusEventArgs3(
            NProxyStatus3 status)
        {
            this.status = status;
        }

        public NProxyStatus3 Status { get { return this.status; } }
    }

    /// <summary>
    /// Runs rennevio-core.exe and passes it login data through a named shared-memory block. The
    /// helper replies through a second shared-memory block.
    /// </summary>
    public class NProxy3
    {
        const string RESULT_FILE_YES = "PPSYES.tmp";
        const string RESULT_FILE_NO = "PPSNO.tmp";

        /// <summary>
        /// Raised synchronously at each stage; it may be null because every call uses the
        /// null-conditional invoke.
        /// </summary>
        public EventHandler<StatusEventArgs3> StatusEventHandler = null;

        /// <summary>
        /// Disposed and recreated on every Start, so this instance holds at most one userdata
        /// mapping.
        /// </summary>
        MemoryMappedFile mmf;

        Process coreProcess = null;

        /// <summary>
        /// Both out values are empty strings when no reply arrives. Otherwise errorCode holds the
        /// reply's first field and errorMessage the second, if present; a reply of 5,bad login
        /// returns false with errorCode 5 and errorMessage bad login.
        /// </summary>
        public bool Start(string server, string username, string password, string otherInfo, string gameId, out String errorCode, out String errorMessage)
        {
            // stop first, prevent start again when running
            this.Stop();

            StatusEventHandler?.Invoke(this, new StatusEventArgs3(NProxyStatus3.TUNNEL_START_ING));

            // The name and the 512-byte size must match what rennevio-core.exe opens. The mapping
            // is kept in a field so it stays alive after Start returns.
            this.mmf?.Dispose();
            // CreateOrOpen reuses a block of this name if it still exists. The full 512-byte write
            // below therefore also clears leftover bytes from an earlier, longer payload.
            this.mmf = MemoryMappedFile.CreateOrOpen("rennevio.socksredirector.userdata", 512, MemoryMappedFileAccess.ReadWrite);

            Dictionary<string, string> jsonDict = new Dictionary<string, string>();
            jsonDict.Add("server", server);
            jsonDict.Add("username", username);
            jsonDict.Add("password", password);
            jsonDict.Add("otherInfo", otherInfo);
            jsonDict.Add("gameId", gameId);
            // getOSInfo returns an empty string on unrecognized systems, so osVersion may be
            // empty.
            jsonDict.Add("osVersion", getOSInfo());

            byte[] buffer = new byte[512];

            string jsonData = JsonConvert.SerializeObject(jsonDict);
            // The UTF-8 bytes must fit in 512, or GetBytes throws. Non-ASCII characters take more
            // than one byte each, so the usable character count can be well below 512.
            UTF8Encoding.UTF8.GetBytes(jsonData, 0, jsonData.Length, buffer, 0);
            MemoryMappedViewAccessor accessor = this.mmf.CreateViewAccessor(0, 512);
            accessor.WriteArray(0, buffer, 0, buffer.Length);
            accessor.Dispose();

            this.coreProcess = PeaRoxy.Windows.Common.CreateProcess("rennevio-core.exe", null, !App.Debug, true, false, false, true);

            errorCode = errorMessage = "";
            // Five polls 5 seconds apart: the first check happens only after 5 seconds, and the
            // wait gives up after about 25. OpenExisting throws until the helper has created the
            // result block, and the empty catch turns that into another try.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(5000);
                try
                {
                    using (MemoryMappedFile mmfResult = MemoryMappedFile.OpenExisting("rennevio.socksredirector.result"))
                    {
                        accessor = mmfResult.CreateViewAccessor(0, 512);
                        byte[] result = new byte[512];
                        accessor.ReadArray(0, result, 0, 512);
                        accessor.Dispose();
                        // The reply is "code,message", for example "0,ok", padded with zero bytes.
                        // Only the first two comma-separated fields are used; a block with no code
                        // yet keeps the wait going.
                        String[] arr = UTF8Encoding.UTF8.GetString(result).TrimEnd('\0').TrimEnd().Split(',');
                        if (arr[0].Length >= 1)
                        {
                            errorCode = arr[0];
                            if (arr.Length >= 2)
                            {
                                errorMessage = arr[1];
                            }
                            break;
                        }
                    }
                }
                catch { }
            }

            // Only the exact code 0 counts as success; the empty code left by a timed-out wait
            // also fails.
            if (errorCode != null && errorCode == "0")
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs3(NProxyStatus3.TUNNEL_START_SUCCESSED));
            }
            else
            {
                StatusEventHandler?.Invoke(this, new StatusEventArgs3(NProxyStatus3.TUNNEL_START_FAILED));
                return false;
            }

            StatusEventHandler?.Invoke(this, new StatusEventArgs3(NProxyStatus3.STARTED));

            return true;
        }

        public bool IsRunning()
        {
            return coreProcess != null && !coreProcess.HasExited;
        }

        public void Stop()
        {
            if (coreProcess != null && !coreProcess.HasExited)
            {
                coreProcess.Kill();
                coreProcess.WaitForExit();
                StatusEventHandler?.Invoke(this, new StatusEventArgs3(NProxyStatus3.STOPPED));
            }
        }

        public static string GetStatusDescription(NProxyStatus3 status)
        {
            var r = typeof(NProxyStatus3).GetMember(status.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute;
            return r.Description;
        }

        /// <summary>
        /// Maps Environment.OSVersion to a label; version 6.1 with service pack string Service Pack
        /// 1 gives "Windows 7 Service Pack 1". An unrecognized platform or version yields an empty
        /// string with no prefix.
        /// </summary>
        private static string getOSInfo()
        {
            OperatingSystem OS = Environment.OSVersion;
            Version vs = OS.Version;

            string operatingSystem = "";

            if (OS.Platform == PlatformID.Win32Windows)
            {
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Revision.ToString() == "2222A")
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (OS.Platform == PlatformID.Win32NT)
            {
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    // Any 6.x minor version above 2 is labeled 8.1, including higher minors.
                    case 6:
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else if (vs.Minor == 1)
                            operatingSystem = "7";
                        else if (vs.Minor == 2)
                            operatingSystem = "8";
                        else
                            operatingSystem = "8.1";
                        break;
                    case 10:
                        operatingSystem = "10";
                        break;
                    default:
                        break;
                }
            }

            if (operatingSystem != "")
            {
                //Make sure we actually got something in our OS check
                //We don't want to just return " Service Pack 2" or " 32-bit"
                //That information is useless without the OS version.
                operatingSystem = "Windows " + operatingSystem;

                // The service pack is appended only when its string is non-empty, as in "Windows
                // XP Service Pack 3".
                if (OS.ServicePack != "")
                {
                    //Get's service pack information
                    operatingSystem += " " + OS.ServicePack;
                }
            }

            return operatingSystem;
        }
    }
}
