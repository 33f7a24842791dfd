/*
 * Passes a report request string to the native report engine and returns its response as UTF-8
 * text; OpenReport hands back a native buffer and its byte length, and CloseReport releases that
 * buffer once the bytes are copied.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.pelvevel.biz.webreports
{
    public class WebReports
    {

        public string WebReports_GenericHandler(string request, int userId, int requestType)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            // Only the first 20 characters of the request are logged.
            log.DebugLvl("WebReports::WebReports_GenericHandler", 2, string.Format("Generic handler received a string request [{0}...]. Processing.", request.Length > 20 ? request.Substring(0, 20) : request));

            IntPtr responce = IntPtr.Zero;
            int length = 0;            
            WebReportsInvoke.OpenReport(request, ref responce, ref length, userId, requestType);

            // The bytes are copied into managed memory before CloseReport, since the native buffer
            // is released after that call.
            byte[] arr = new byte[length];
            Marshal.Copy(responce, arr, 0, length);

            string reportResponse = Encoding.UTF8.GetString(arr);
            log.DebugLvl("WebReports::WebReports_GenericHandler", 2, string.Format("response Length {0}...", length));

            WebReportsInvoke.CloseReport(responce);

            return reportResponse;
        }

        internal static class WebReportsInvoke
        {
            [DllImport("CVReportEngine.dll", CharSet = CharSet.Ansi, EntryPoint = "OpenReport")]
            public static extern void OpenReport(string request, ref IntPtr responce, ref int length, int userId, int requestType);

            [DllImport("CVReportEngine.dll", CharSet = CharSet.Ansi, EntryPoint = "CloseReport")]
            public static extern void CloseReport(IntPtr handle);
        }
    }
}
