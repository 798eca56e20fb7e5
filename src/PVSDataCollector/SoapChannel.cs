using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;

namespace PVSDataCollector
{
    class SoapChannel : Channel
    {
        public override string EncryptString(string str)
        {
            return str;
        }

        public override string DecryptString(string str)
        {
            return str;
        }

        public override int GetCommunicationErrorNumber()
        {
            return 4000;
        }

        public override int GetChannelNotOpenErrorNumber()
        {
            return 4001;
        }

        public override int GetTimeoutErrorNumber()
        {
            return 4002;
        }

        public override string GetCommunicationErrorType()
        {
            return "GeneralCommunicationException";
        }

        public override string GetChannelNotOpenErrorType()
        {
            return "ChannelNotOpenException";
        }

        public override string GetTimeoutErrorType()
        {
            return "TimeoutException";
        }

        /// <summary>
        /// A lightweight request whose only purpose is to show that the server answers on this
        /// channel.
        /// </summary>
        private SoapServer.MapiReturn TestInfoCall()
        {
            string[] fields = new string[] { "type" };
            KeyValuePair<string, string>[][] records;
            return ExecuteInfo("Version", null, fields, out records);
        }

        //Returns just an IChannel interface because we don't want to expose the high level
        //connection class
        public static IChannel connect(string hostname, int port, ConnectProtocol protocol)
        {
            // The opened channel is checked with a Version info call. If openChannel returned
            // non-zero or the check fails, the channel is closed and null is returned.
            SoapChannel channel = new SoapChannel();
            int result = channel.openChannel(hostname, port, protocol);
            if (0 == result)
            {
                //Test with a call to execute an info function.
                SoapServer.MapiReturn mapiReturn = channel.TestInfoCall();
                if (mapiReturn.returnCode != 0)
                {
                    channel.LogError(mapiReturn.message);
                    channel.closeChannel();
                    return null;
                }
                return channel;
            }
            channel.closeChannel();
            return null;
        }

        //Returns just an IChannel interface because we don't want to expose the high level
        //connection class
        public static IChannel connect(string hostname, int port, ConnectProtocol protocol, string username, string password, string domain)
        {
            // Same as the overload above, with the Windows credentials applied to the channel
            // before the check.
            SoapChannel channel = new SoapChannel();
            int result = channel.openChannel(hostname, port, protocol, username, password, domain);
            if (0 == result)
            {
                //Test with a call to execute an info function.
                SoapServer.MapiReturn mapiReturn = channel.TestInfoCall();
                if (mapiReturn.returnCode != 0)
                {
                    channel.LogError(mapiReturn.message);
                    channel.closeChannel();
                    return null;
                }
                return channel;
            }
            channel.closeChannel();
            return null;
        }

        public override void LogError(string message)
        {
            WriteLog("ERROR", message);
        }

        public override void LogFatal(string message)
        {
            WriteLog("FATAL", message);
        }

        public override void LogWarn(string message)
        {
            WriteLog("WARN", message);
        }

        public override void LogDebug(string message)
        {
            WriteLog("DEBUG", message);
        }

        public override void LogInfo(string message)
        {
            WriteLog("INFO", message);
        }

        /// <summary>
        /// Every level goes to standard output with its level prefix.
        /// </summary>
        private void WriteLog(string level, string message)
        {
            Console.WriteLine("{0}: {1}", level, message);
        }
    }
}
