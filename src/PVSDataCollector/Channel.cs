/*
 * Wraps a WCF CommandSetClient that talks to a command-set service over HTTP, TCP or named pipes,
 * and turns remote failures into MapiReturn values instead of exceptions. openChannel builds the
 * endpoint and binding from hostname, port and protocol, saves them with the encrypted
 * credentials, then starts a KeepAlive. The protected channel property reuses that saved state to
 * rebuild a missing or faulted client. Each Execute method first checks the latched fatalReturn,
 * then makes up to three attempts that retry non-timeout exceptions, and gathers any remaining
 * pages or chunks through GUID-keyed follow-up calls. CheckMapiReturn then latches fatal codes and
 * fetches trailing partial returns. Subclasses supply encryption, logging and error numbers
 * through the virtual members.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SoapServer;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;
using System.Globalization;

namespace PVSDataCollector
{
    /// <summary>
    /// Holds one client at a time in channel_. Every open replaces it, and every close disposes it
    /// and sets the field to null.
    /// </summary>
    public class Channel : IChannel, IDisposable
    {
        /// <summary>
        /// Default cap in bytes for an inbound message. It seeds maxReceivedMessageSize_ and is
        /// applied to the TCP and HTTP bindings when a channel is opened.
        /// </summary>
        private const long DEFAULT_MAX_RECEIVED_MESSAGE_SIZE = 594244L;

        /// <summary>
        /// Scheme prefixes are joined with the hostname, an optional port and CHANNEL_PATH to build
        /// the endpoint URI in openChannelNoKeepAlive.
        /// </summary>
        private const string HTTP_PROTOCOL = "http://";
        private const string TCP_PROTOCOL = "net.tcp://";
        private const string IPC_PROTOCOL = "net.pipe://";

        protected const string CHANNEL_PATH = "/pvs/mapi/commandset";

        /// <summary>
        /// Used when the registry key or value is missing or unreadable. Any stored value is
        /// clamped into MIN_CONNECTION_TIMEOUT..MAX_CONNECTION_TIMEOUT.
        /// </summary>
        private const int DEFAULT_CONNECTION_TIMEOUT = 120;  // in seconds
        private const int MIN_CONNECTION_TIMEOUT = 30;  // in seconds

        /// <summary>
        /// Upper clamp for the registry timeout. It is compared against the same seconds value, so
        /// it is in seconds too.
        /// </summary>
        protected const int MAX_CONNECTION_TIMEOUT = 60000;

        // Registry key
        private const string REG = @"Software\Obrotro\ProvisioningServices";

        /// <summary>
        /// Number of attempts each Execute method makes when the call throws anything other than a
        /// TimeoutException.
        /// </summary>
        private const int maxRetryCount = 3;
                       
        /// <summary>
        /// Connection parameters are saved by openChannelNoKeepAlive so that the channel property
        /// can rebuild a faulted client against the same endpoint.
        /// </summary>
        private ConnectProtocol protocol_ = ConnectProtocol.PROTOCOL_HTTP;
        private CommandSetClient channel_ = null;
        /// <summary>
        /// Latched result carrying one of the codes listed in checkFatal. While it is set, every
        /// Execute method returns it without calling the service. Only openChannelNoKeepAlive
        /// clears it.
        /// </summary>
        private MapiReturn fatalReturn = null;
        private long maxReceivedMessageSize_ = DEFAULT_MAX_RECEIVED_MESSAGE_SIZE;
        private string hostname_ = null;
        private int port_ = 0;

        /// <summary>
        /// Credentials as returned by EncryptString. The username, password and domain properties
        /// run them back through DecryptString when the channel is rebuilt.
        /// </summary>
        private string encUsername_ = null;
        private string encPassword_ = null;
        private string encDomain_ = null;
        private bool usingCredentials_ = false;

        /// <summary>
        /// Started by openChannel and stopped by closeChannel. openChannelNoKeepAlive and
        /// closeChannelNotKeepAlive leave it alone.
        /// </summary>
        private KeepAlive keepAlive = null;

        /// <summary>
        /// Protected, so instances come only from subclasses, which provide logging, encryption and
        /// error numbers.
        /// </summary>
        protected Channel()
        {
        }

        /// <summary>
        /// Identity transform by default. Credentials are stored through this method and read back
        /// through DecryptString, so an override pair must round-trip.
        /// </summary>
        public virtual string EncryptString(string str)
        {
            return str;
        }

        public virtual string DecryptString(string str)
        {
            return str;
        }

        public virtual void LogError(string message)
        {
            // Make sure any subclass implements this.
        }

        public virtual void LogFatal(string message)
        {
            // Make sure any subclass implements this.
        }

        public virtual void LogWarn(string message)
        {
            // Make sure any subclass implements this.
        }

        public virtual void LogDebug(string message)
        {
            // Make sure any subclass implements this.
        }

        public virtual void LogInfo(string message)
        {
            // Make sure any subclass implements this.
        }

        /// <summary>
        /// Closes the client and stops keep-alive through closeChannel. The close result number is
        /// discarded here.
        /// </summary>
        public void Dispose()
        {
            closeChannel();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the channel only when free is true.
        /// </summary>
        protected virtual void Dispose(bool free)
        {
            if (free)
            {
                closeChannel();
            }
        }

        /// <summary>
        /// Default error numbers. checkFatal tests fixed literals, so with these defaults a
        /// communication failure, a channel that is not open and a timeout all latch as fatal.
        /// </summary>
        public virtual int GetCommunicationErrorNumber()
        {
            return 4000;
        }

        public virtual int GetChannelNotOpenErrorNumber()
        {
            return 4001;
        }

        public virtual int GetTimeoutErrorNumber()
        {
            return 4002;
        }

        public virtual string GetCommunicationErrorType()
        {
            return "GeneralCommunicationException";
        }

        public virtual string GetChannelNotOpenErrorType()
        {
            return "ChannelNotOpenException";
        }

        public virtual string GetTimeoutErrorType()
        {
            return "TimeoutException";
        }

        /// <summary>
        /// Stores r as the latched fatal result when its code is in the list below. Other codes
        /// leave any earlier fatal result in place rather than clearing it. A null argument throws
        /// ArgumentNullException.
        /// </summary>
        public virtual void checkFatal(MapiReturn r)
        {
            if(r == null)
            {
                throw new ArgumentNullException("r");
            }

            switch (r.returnCode)
            {
                case 18:
                case 32:
                case 119:
                case 120:
                case 4000:
                case 4001:
                case 4002:
                case 4003:
                    {
                        fatalReturn = r;
                        break;
                    }
                default:
                    break;
            }
        }

        //The maximum number of bytes in an inbound message.
        public long maxReceivedMessageSize
        {
            // Read only when a channel is opened, so a change takes effect on the next open. The
            // named-pipe binding does not receive it.
            get { return maxReceivedMessageSize_; }
            set { maxReceivedMessageSize_ = value; }
        }

        /// <summary>
        /// Returns null unless a username was given to an open; otherwise it decrypts the stored
        /// value. The channel property passes these three values back into openChannel when it
        /// rebuilds the client.
        /// </summary>
        public string username
        {
            get
            {
                string username = null;
                if (usingCredentials && encUsername_ != null)
                {
                    username = DecryptString(encUsername_);
                }

                return username;
            }
        }

        public string password
        {
            get
            {
                string password = null;
                if (usingCredentials && encPassword_ != null)
                {
                    password = DecryptString(encPassword_);
                }

                return password;
            }
        }

        public string domain
        {
            get
            {
                string domain = null;
                if (usingCredentials && encDomain_ != null)
                {
                    domain = DecryptString(encDomain_);
                }

                return domain;
            }
        }

        public bool usingCredentials
        {
            get { return usingCredentials_; }
        }

        /// <summary>
        /// Opens without Windows credentials; the overload below receives null for all three.
        /// </summary>
        public int openChannel(string hostname, int port, ConnectProtocol protocol)
        {
            return openChannel(hostname, port, protocol, null, null, null);
        }

        /// <summary>
        /// Closing first stops and drops any earlier KeepAlive and client before the new ones are
        /// created. Keep-alive is started whatever openChannelNoKeepAlive returns, and that result
        /// is passed through unchanged.
        /// </summary>
        public int openChannel(string hostname, int port, ConnectProtocol protocol, string username, string password, string domain)
        {
            closeChannel();
            int result = openChannelNoKeepAlive(hostname, port, protocol, username, password, domain);
            startKeepAlive();
            return result;
        }

        /// <summary>
        /// Creates a new CommandSetClient but does not close an existing one or touch keep-alive.
        /// It clears fatalReturn and saves the connection parameters first, so that later calls can
        /// reopen. It returns 0 whenever it returns; an invalid hostname makes the Uri constructor
        /// throw instead.
        /// </summary>
        public int openChannelNoKeepAlive(string hostname, int port, ConnectProtocol protocol, string username, string password, string domain)
        {
            fatalReturn = null;
            hostname_ = hostname;
            port_ = port;
            protocol_ = protocol;

            string urlStr = null;
            string spnStr = null;

            System.ServiceModel.Channels.Binding binding = null;
            EndpointAddress epAddress = null;
            
            switch (protocol)
            {
                case ConnectProtocol.PROTOCOL_IPC:
                    urlStr = IPC_PROTOCOL + hostname + CHANNEL_PATH;
                    epAddress = new EndpointAddress(new Uri(urlStr));
                    binding = new NetNamedPipeBinding();
                    break;
                case ConnectProtocol.PROTOCOL_TCP:
                    port++;
                    urlStr = TCP_PROTOCOL + hostname + ":" + port + CHANNEL_PATH;
                    spnStr = string.Format("{0}/{1}:{2}", "PVSSoap", hostname, port);
                    epAddress = new EndpointAddress(new Uri(urlStr), new SpnEndpointIdentity(spnStr));
                    binding = new NetTcpBinding();
                    ((NetTcpBinding)binding).MaxReceivedMessageSize = maxReceivedMessageSize;
                    break;
                // Any protocol value not matched above falls through to HTTP, which uses the port
                // as given.
                case ConnectProtocol.PROTOCOL_HTTP:
                default:
                    urlStr = HTTP_PROTOCOL + hostname + ":" + port + CHANNEL_PATH;
                    epAddress = new EndpointAddress(new Uri(urlStr));
                    WSHttpBinding wsBinding = new WSHttpBinding();
                    binding = wsBinding;
                    wsBinding.MaxReceivedMessageSize = maxReceivedMessageSize;
                    break;
            }

            LogDebug(string.Format("Connecting to: {0}", urlStr));
            if (string.IsNullOrEmpty(spnStr) == false)
            {
                LogDebug(string.Format("SPN: {0}", spnStr));
            }
            
            // The Windows credential is set only when a username is given. Password and domain may
            // each be null, and are then stored as null.
            channel_ = new CommandSetClient(binding, epAddress);
            if (null != username)
            {
                channel_.ClientCredentials.Windows.ClientCredential = new NetworkCredential(username, password, domain);
                usingCredentials_ = true;

                encUsername_ = EncryptString(username);

                if (password != null)
                {
                    encPassword_ = EncryptString(password);
                }
                else
                {
                    encPassword_ = null;
                }

                if (domain != null)
                {
                    encDomain_ = EncryptString(domain);
                }
                else
                {
                    encDomain_ = null;
                }
            }

            // The AllowedImpersonationLevel should be declared here in order to safeguard any possible
            // impersonating activities we may have in the future.
            channel_.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;

            // The timeout applies to every operation on this client. TimeSpan(0, 0, n) is n
            // seconds, so a registry value of 300 gives five minutes per call.
            int connTime = GetMapiChannelTimeout();
            channel_.InnerChannel.OperationTimeout = new TimeSpan(0, 0, connTime);

            return 0;
        }

        // All Mapi calls are protected by the same channel timeout value.
        protected virtual int GetMapiChannelTimeout()
        {
            // Reads ConnectionTimeout from the REG path under HKEY_LOCAL_MACHINE and clamps it: 10
            // becomes 30, and 90000 becomes 60000. A missing key logs and keeps 120. A missing
            // value yields the 120 default through GetValue.
            int timeout = DEFAULT_CONNECTION_TIMEOUT;

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(REG))
                {
                    if (regKey != null)
                    {
                        // The cast throws when the stored value is not a 32-bit integer, and the
                        // catch below then falls back to the default.
                        timeout = (int)regKey.GetValue("ConnectionTimeout", DEFAULT_CONNECTION_TIMEOUT);
                        if (timeout < MIN_CONNECTION_TIMEOUT)
                        {
                            timeout = MIN_CONNECTION_TIMEOUT;
                        }
                        if (timeout > MAX_CONNECTION_TIMEOUT)
                        {
                            timeout = MAX_CONNECTION_TIMEOUT;
                        }
                    }
                    else
                    {
                        LogDebug("can not open ConnectionTimeout registry key, default value will be used");
                    }
                }
            }
            catch (Exception)
            {
                timeout = DEFAULT_CONNECTION_TIMEOUT;
                LogDebug("can not open ConnectionTimeout registry key, default value will be used");
            }

            LogInfo("Mapi channel connection timeout is " + timeout.ToString(CultureInfo.InvariantCulture) + " seconds.");
            return timeout;
        }
        /// <summary>
        /// Each Execute method reads this property more than once, so any read may rebuild the
        /// client. After an exception faults the client, the next retry attempt gets a fresh one.
        /// With port_ 0, as for a named-pipe open given no port, no rebuild happens.
        /// </summary>
        protected ICommandSet channel
        {
            get
            {
                // Reading this property reopens a missing or faulted channel, and that also
                // restarts keep-alive. The hostname, port, protocol and any stored Windows
                // credentials are reused.
                if ((channel_ == null || channel_.State == CommunicationState.Faulted) && hostname_ != null && port_ != 0)
                {
                    openChannel(hostname_, port_, protocol_, username, password, domain);
                }
                return channel_;
            }
        }

        /// <summary>
        /// Used by KeepAlive so that rebuilding a faulted client does not start another keep-alive.
        /// It closes the faulted client first. It returns null when channel_ is null, because the
        /// State read throws, and also when the rebuild throws.
        /// </summary>
        protected ICommandSet channelNoNewKeepAlive
        {
            get
            {
                try
                {
                    if (channel_.State == CommunicationState.Faulted && hostname_ != null && port_ != 0)
                    {
                        closeChannelNotKeepAlive();
                        openChannelNoKeepAlive(hostname_, port_, protocol_, username, password, domain);
                    }
                    return channel_;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A healthy client gets Close and a faulted one gets Abort, because WCF Close throws on a
        /// faulted channel. If Close throws, the client is aborted and the communication error
        /// number is returned. Either way the client is disposed and cleared.
        /// </summary>
        public int closeChannelNotKeepAlive()
        {
            int result = 0;

            if (channel_ != null)
            {
                try
                {
                    if (channel_.State != CommunicationState.Faulted)
                    {
                        channel_.Close();
                    }
                    else
                    {
                        channel_.Abort();
                    }
                }
                catch (Exception e)
                {
                    result = GetCommunicationErrorNumber();
                    LogError(e.GetType().Name + ": " + e.Message);
                    channel_.Abort();
                }

                ((IDisposable)channel_).Dispose();
                channel_ = null;
            }

            return result;
        }

        /// <summary>
        /// Stops and drops the keep-alive first, then closes the client and returns the close
        /// result.
        /// </summary>
        public int closeChannel()
        {
            if (keepAlive != null)
            {
                keepAlive.stop();
                keepAlive = null;
            }

            return closeChannelNotKeepAlive();
        }

        /// <summary>
        /// Replaces keepAlive without stopping an existing one. openChannel calls it right after
        /// closeChannel has cleared the field.
        /// </summary>
        public void startKeepAlive()
        {
            keepAlive = new KeepAlive(this);
            keepAlive.start();
        }

        /// <summary>
        /// Timeout results carry the timeout error number, which checkFatal latches with the
        /// default numbers.
        /// </summary>
        private MapiReturn ProcessTimeout(TimeoutException e)
        {
            MapiReturn mapiReturn = new MapiReturn();
            mapiReturn.returnCode = GetTimeoutErrorNumber();
            mapiReturn.exceptionType = GetTimeoutErrorType();
            mapiReturn.message = e.GetType().Name + ": " + e.Message;

            LogError(mapiReturn.message);

            return mapiReturn;
        }

        /// <summary>
        /// The message has the exception type and text, plus a second line with the inner
        /// exception's type and text when there is one.
        /// </summary>
        private MapiReturn ProcessException(Exception e)
        {
            MapiReturn mapiReturn = new MapiReturn();
            mapiReturn.returnCode = GetCommunicationErrorNumber();
            mapiReturn.exceptionType = GetCommunicationErrorType();

            StringBuilder message = new StringBuilder(256);
            message.AppendFormat("{0}: {1}\n", e.GetType().Name, e.Message);
            if(e.InnerException != null) {
                message.AppendFormat("Inner Exception: {0}: {1}", e.InnerException.GetType().Name, e.InnerException.Message);
            }

            mapiReturn.message = message.ToString();

            LogError(mapiReturn.message);

            return mapiReturn;
        }

        /// <summary>
        /// The error type name is reused as the message.
        /// </summary>
        private MapiReturn ProcessChannelNotOpen()
        {
            MapiReturn mapiReturn = new MapiReturn();
            mapiReturn.exceptionType = GetChannelNotOpenErrorType();
            mapiReturn.returnCode = GetChannelNotOpenErrorNumber();
            mapiReturn.message = GetChannelNotOpenErrorType();

            LogError(mapiReturn.message);

            return mapiReturn;
        }

        /// <summary>
        /// Runs on every Execute result, first latching fatal codes. When the server gave a
        /// nextGUID and reported more partial returns than it sent, the rest are fetched. For
        /// example, totalPartialReturn 5 with 2 sent: a 5-slot array gets the first 2, then
        /// ExecuteMapiReturnNext pages fill it from offset 2 up to 5, and each page's message is
        /// appended.
        /// </summary>
        private MapiReturn CheckMapiReturn(MapiReturn mapiReturn)
        {
            checkFatal(mapiReturn);

            if (mapiReturn.nextGUID != null && mapiReturn.totalPartialReturn > mapiReturn.partialReturn.Length)
            {
                try
                {
                    KeyValuePair<string, MapiReturn>[] partialReturns = new KeyValuePair<string, MapiReturn>[mapiReturn.totalPartialReturn];
                    StringBuilder result = new StringBuilder(mapiReturn.message);
                    Array.Copy(mapiReturn.partialReturn, 0, partialReturns, 0, mapiReturn.partialReturn.Length);
                    int offset = mapiReturn.partialReturn.Length;

                    MapiReturn partialMapiReturn = new MapiReturn();
                    while (offset < mapiReturn.totalPartialReturn)
                    {
                        string nextMessage;
                        KeyValuePair<string, MapiReturn>[] nextPartialReturn;
                        // Reading channel may rebuild the client here. Each follow-up uses the
                        // original nextGUID.
                        partialMapiReturn = channel.ExecuteMapiReturnNext(out nextPartialReturn, out nextMessage, mapiReturn.nextGUID);
                        if (partialMapiReturn.returnCode != 0)
                        {
                            break;
                        }
                        result.Append(nextMessage);
                        Array.Copy(nextPartialReturn, 0, partialReturns, offset, nextPartialReturn.Length);
                        offset += nextPartialReturn.Length;
                    }
                    // If a follow-up returns non-zero, the first response is returned with only
                    // its first page, and the failing code is not reported. A thrown exception
                    // instead replaces the whole result with a timeout or communication error.
                    // That error is not passed through checkFatal, because the check already ran
                    // above.
                    if (partialMapiReturn.returnCode == 0)
                    {
                        mapiReturn.partialReturn = partialReturns;
                        mapiReturn.message = result.ToString();
                    }
                }
                catch (TimeoutException e)
                {
                    mapiReturn = ProcessTimeout(e);
                }
                catch (Exception e)
                {
                    mapiReturn = ProcessException(e);
                }
            }
            return mapiReturn;
        }

        /// <summary>
        /// This pattern is shared by every Execute method. A latched fatal result is returned at
        /// once. Otherwise up to three attempts are made: a TimeoutException ends the loop
        /// immediately with a timeout result, and any other exception retries. After three failing
        /// attempts, the last communication error goes to CheckMapiReturn, which latches it with
        /// the default numbers.
        /// </summary>
        public MapiReturn ExecuteAdd(string command, KeyValuePair<string, string>[] record, out string resultId)
        {
            resultId = null;

            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            // Reading channel here may rebuild a faulted client. Null means there is no client and
            // no saved endpoint to rebuild one.
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteAdd(out resultId, command, record);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        public MapiReturn ExecuteDelete(string command, KeyValuePair<string, string>[] parameters)
        {
            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteDelete(command, parameters);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// ExecuteGetFirst returns the first page, the total count and a GUID for the rest. When
        /// count exceeds the first page, ExecuteGetNext pages are copied in order. For example,
        /// count 250 with 100 sent first: later pages fill slots from 100 until the offset reaches
        /// 250.
        /// </summary>
        public MapiReturn ExecuteGet(string command, KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields, out KeyValuePair<string, string>[][] records)
        {
            records = null;

            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        int count;
                        string nextGUID = null;
                        mapiReturn = channel.ExecuteGetFirst(out records, out count, out nextGUID, command, parameters, sortField, ascending, fields);
                        if (mapiReturn.returnCode == 0 && nextGUID != null)
                        {
                            if (records != null && count > records.Length)
                            {
                                KeyValuePair<string, string>[][] combinedRecords = new KeyValuePair<string, string>[count][];
                                Array.Copy(records, 0, combinedRecords, 0, records.Length);
                                int offset = records.Length;
                                records = null; // if done reassign a new combinedRecords

                                while (offset < count)
                                {
                                    KeyValuePair<string, string>[][] nextRecords;
                                    mapiReturn = channel.ExecuteGetNext(out nextRecords, nextGUID);
                                    if (mapiReturn.returnCode != 0)
                                    {
                                        break;
                                    }
                                    Array.Copy(nextRecords, 0, combinedRecords, offset, nextRecords.Length);
                                    offset += nextRecords.Length;
                                }
                                // If any page fails, records stays null and the failing page's
                                // result is returned, so a partial set is not handed back.
                                if (mapiReturn.returnCode == 0)
                                {
                                    records = combinedRecords;
                                }
                            }
                        }
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                   catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        public MapiReturn ExecuteInfo(string command, KeyValuePair<string, string>[] parameters, string[] fields, out KeyValuePair<string, string>[][] records)
        {
            records = null;

            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteInfo(out records, command, parameters, fields);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        // Unlike the other methods, this one also writes the full exception to the
                        // console before turning it into a result.
                        Console.WriteLine(e.ToString());
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        public MapiReturn ExecuteRun(string command, KeyValuePair<string, string>[] parameters)
        {
            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteRun(command, parameters);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        public MapiReturn ExecuteRunWithReturn(string command, KeyValuePair<string, string>[] parameters, out string rv)
        {
            rv = null;

            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteRunWithReturn(out rv, command, parameters);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// Null input throws before the fatal check is reached.
        /// </summary>
        public MapiReturn ExecuteRunByteArrayInput(string command, KeyValuePair<string, string>[] parameters, byte[] dataIn)
        {
            if (dataIn == null)
            {
                throw new ArgumentNullException("dataIn");
            }

            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        int dataSize;
                        string nextGUID = null;
                        // Input over 10000 bytes is split. The first call carries the command, the
                        // first 10000 bytes, the full size and a new GUID.
                        // ExecuteRunByteArrayInputNext then sends the rest under that GUID. For
                        // example, 25000 bytes goes as 10000, 10000, then 5000. Sending stops at
                        // the first non-zero return.
                        int chunkSize = 10000;
                        if ((dataSize = dataIn.Length) > chunkSize)
                        {
                            // A retry after an exception resends everything from the start under a
                            // fresh GUID.
                            nextGUID = Guid.NewGuid().ToString();
                            byte[] chunk = new byte[chunkSize]; // first chunk to send
                            Array.Copy(dataIn, 0, chunk, 0, chunkSize);
                            mapiReturn = channel.ExecuteRunByteArrayInputFirst(command, parameters, chunk, dataSize, nextGUID);
                            int offset = chunkSize;
                            while (offset < dataSize && mapiReturn.returnCode == 0)
                            {
                                // The buffer is shrunk only for the final short chunk. The chunk
                                // size starts again at 10000 each time the retry loop runs this
                                // block.
                                if (dataSize - offset < chunkSize)
                                {
                                    chunkSize = dataSize - offset;
                                    chunk = new byte[chunkSize]; // last chunk
                                }
                                Array.Copy(dataIn, offset, chunk, 0, chunkSize);
                                offset += chunkSize;
                                mapiReturn = channel.ExecuteRunByteArrayInputNext(nextGUID, chunk);
                            }
                        }
                        else
                        {
                            // Input of 10000 bytes or less goes in a single call with a null GUID.
                            mapiReturn = channel.ExecuteRunByteArrayInputFirst(command, parameters, dataIn, dataSize, nextGUID);
                        }
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// Mirrors ExecuteGet for bytes. The first call gives the leading bytes, the total size and
        /// a GUID, and ExecuteRunByteArrayOutputNext chunks are appended until the total is
        /// reached.
        /// </summary>
        public MapiReturn ExecuteRunByteArrayOutput(string command, KeyValuePair<string, string>[] parameters, out byte[] dataOut)
        {
            dataOut = null;

            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        int dataSize;
                        string nextGUID;

                        mapiReturn = channel.ExecuteRunByteArrayOutputFirst(out dataOut, out dataSize, out nextGUID, command, parameters);

                        if (mapiReturn.returnCode == 0 && nextGUID != null)
                        {
                            if (dataOut != null && dataSize > dataOut.Length)
                            {
                                byte[] combinedDataOut = new byte[dataSize];
                                Array.Copy(dataOut, 0, combinedDataOut, 0, dataOut.Length);
                                int offset = dataOut.Length;
                                dataOut = null; // if done reassign a new combinedDataOut

                                while (offset < dataSize)
                                {
                                    byte[] nextDataOut;
                                    mapiReturn = channel.ExecuteRunByteArrayOutputNext(out nextDataOut, nextGUID);
                                    if (mapiReturn.returnCode != 0)
                                    {
                                        break;
                                    }
                                    Array.Copy(nextDataOut, 0, combinedDataOut, offset, nextDataOut.Length);
                                    offset += nextDataOut.Length;
                                }

                                // dataOut stays null when any follow-up chunk returns non-zero,
                                // and that chunk's result is returned.
                                if (mapiReturn.returnCode == 0)
                                {
                                    dataOut = combinedDataOut;
                                }
                            }
                        }
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// Same fatal check and retry handling as ExecuteAdd. A retry resends the same parameters
        /// and fields.
        /// </summary>
        public MapiReturn ExecuteSet(string command, KeyValuePair<string, string>[] parameters, KeyValuePair<string, string>[] fields)
        {
            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteSet(command, parameters, fields);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// Like ExecuteSet, but sends one field array per record in a single call.
        /// </summary>
        public MapiReturn ExecuteSetList(string command, KeyValuePair<string, string>[] parameters, KeyValuePair<string, string>[][] fields)
        {
            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteSetList(command, parameters, fields);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// Sends all transaction commands in one call. A retry resends the whole batch.
        /// </summary>
        public MapiReturn ExecuteMacroSet(TransactionCommand[] commands)
        {
            if (fatalReturn != null)
            {
                return fatalReturn;
            }

            MapiReturn mapiReturn = null;
            if (channel != null)
            {
                for (int i = 0; i < maxRetryCount; ++i)
                {
                    try
                    {
                        mapiReturn = channel.ExecuteMacroSet(commands);
                    }
                    catch (TimeoutException e)
                    {
                        mapiReturn = ProcessTimeout(e);
                    }
                    catch (Exception e)
                    {
                        mapiReturn = ProcessException(e);
                        continue;
                    }
                    break;
                }
            }
            else
            {
                mapiReturn = ProcessChannelNotOpen();
            }

            return CheckMapiReturn(mapiReturn);
        }

        /// <summary>
        /// Reads channelNoNewKeepAlive twice, and each read may rebuild a faulted client without
        /// starting another keep-alive. A null client yields the not-open error number. A call that
        /// throws is logged, and the method then returns 0.
        /// </summary>
        public int KeepAlive(int data)
        {
            int result = 0;
            if (channelNoNewKeepAlive != null)
            {
                try
                {
                    result = channelNoNewKeepAlive.KeepAlive(data);
                }
                catch (Exception e)
                {
                    LogError(e.GetType().Name + ": " + e.Message);
                }
            }
            else
            {
                result = GetChannelNotOpenErrorNumber();
            }

            return result;
        }
    }
}
