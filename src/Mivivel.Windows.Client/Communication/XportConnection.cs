/*
 * Runs a TCP client that exchanges checksummed frames with an XPort device and mirrors the
 * device's heating, time, status, timer, password and configuration data into properties and
 * events. Bytes arrive via SocketAsyncEventArgs in ProcessReceive, go through ProcessFrame into
 * ProcessIncomming, which validates one frame per call and dispatches it by command number.
 * Commands 200 and up carry device data that is parsed and stored. Commands 100 to 198 are device
 * requests answered from responseArray, and that same dictionary is where Write stages outgoing
 * values. A cycle-wait mechanism raises Ready after construction, and ReleaseGui after each Write,
 * once every command from 200 to 206 has arrived again.
 */
namespace Mivivel.Windows.Client.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    using Common.Logging;
    using Mivivel.Shared.Extensions;
    using Mivivel.Shared.Parser;
    using Mivivel.Windows.Client.Misc;
    using Mivivel.Windows.Client.Properties;

    /// <summary>
    /// Defines the xport TCP connection.
    /// </summary>
    public class XportConnection : Disposable, IXportConnection
    {
        /// <summary>
        /// A frame is SOF, command, payload length N, N payload bytes, checksum, EOF, so it spans N
        /// + 5 bytes (AdditionalProtocolBytes). The EOF byte sits at index N + 4.
        /// </summary>
        private const byte StartOfFrame = 0x02;

        private const byte EndOfFrame = 0x03;

        private const int MinimumFrameLength = 6;

        /// <summary>
        /// These two values are the states of receivingState. RS_CLEAR means the receiver is
        /// waiting for a short first chunk, and RS_RECEIVE means every incoming chunk is parsed.
        /// </summary>
        private const byte RS_CLEAR = 0x00;

        private const byte RS_RECEIVE = 0x01;

        private static readonly Common.Logging.ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is the fixed buffer that a single ReceiveAsync call fills, so one receive delivers
        /// at most 1024 bytes.
        /// </summary>
        private readonly byte[] rxEventBuffer = new byte[1024];

        /// <summary>
        /// Bytes are collected here across receives until a whole frame is present. Bytes after the
        /// first complete frame stay here for the next call of ProcessIncomming.
        /// </summary>
        private readonly List<byte> rxFrameBuffer = new List<byte>();

        private Socket socket;

        /// <summary>
        /// The value is in the unit that EnableKeepAlive expects. Zero means keep-alive is not
        /// configured on the socket.
        /// </summary>
        private readonly int tcpKeepAliveTime;

        private SocketAsyncEventArgs rxEventArgs;

        /// <summary>
        /// Keys are read-command numbers (100 to 198), and each value is the byte array sent back
        /// when the device requests that command. Byte 0 of an array works as a write-protection
        /// flag: while it is 0x01, device updates for that slot are ignored. ParseProtocolVersion
        /// replaces the whole dictionary with the parser's CommandArray.
        /// </summary>
        private Dictionary<byte, byte[]> responseArray;

        private readonly List<byte> allKnownCommands;

        private readonly List<byte> knownControlCommands;

        private readonly List<byte> knownReadCommands;

        /// <summary>
        /// This is the command set that WaitForCycleToComplete is given. Ready and ReleaseGui fire
        /// only after each of these numbers has arrived since the wait began.
        /// </summary>
        private readonly List<byte> knownWriteCommands;

        /// <summary>
        /// Every command number received since the last WaitForCycleToComplete call is recorded
        /// here, including frames whose data was skipped because of editing or the lock byte.
        /// </summary>
        private readonly List<byte> gottenCommands = new List<byte>();

        /// <summary>
        /// The cycle-wait state is set by WaitForCycleToComplete and checked at the end of
        /// write-command handling in ProcessIncomming. Once all awaited commands have arrived, the
        /// flag is cleared and the callback runs one time.
        /// </summary>
        private List<byte> waitForKnownWriteCommands;

        private bool waitingForCompleteCycle;

        private Action waitForCycleCompleteCallback;

        private byte receivingState = RS_CLEAR;

        #region Events

        /// <summary>
        /// Occurs when the <see cref="XportConnection"/> instance has closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when command arrives from XPort.
        /// </summary>
        public event EventHandler<int> Activity;

        /// <summary>
        /// Occurs when <see cref="XportConnection"/> is ready to be used.
        /// </summary>
        public event EventHandler Ready;

        /// <summary>
        /// Occurs when GUI should be locked for user input.
        /// </summary>
        public event EventHandler LockGui;

        /// <summary>
        /// Occurs when all writing commands has completed.
        /// </summary>
        public event EventHandler WriteComplete;

        /// <summary>
        /// Occurs when GUI should be released for user input.
        /// </summary>
        public event EventHandler ReleaseGui;

        /// <summary>
        /// Occurs when inital TX-commands doesn't trigger listener.
        /// </summary>
        public event EventHandler InitalProcessingFailed;
        #endregion

        /// <summary>
        /// ParseProtocolVersion sets this from the parser. The 0xCF handler compares against this
        /// property, while the other handlers use parser.InterfaceVersion.
        /// </summary>
        public int InterfaceVersion { get; set; }
        #region Extending parsers with this parser
        /// <summary>
        /// The field is null until the first ParseProtocolVersion call. A write-command frame that
        /// arrives before any command 1 forces creation with version 13.
        /// </summary>
        private IXPortParserIcdParser parser = null;

        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public IXPortParserIcdParser Parser
        {
            get { return parser; }
        }
        #endregion
        #region Credentials
        public string LoggedInUserType { get; private set; }

        public int PortNumber { get; set; }


        private bool isEditing;
        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                isEditing = value;
                Log.DebugFormat("IsEditing changed to {0}", value);
            }
        }

        public string PasswordSysAdmin { get; set; }

        public string PasswordAdmin { get; set; }

        public string PasswordOrganist { get; set; }

        public string PasswordGæst { get; set; }

        /// <summary>
        /// The 0xCC frames fill these entries, keyed by user type, and Login compares passwords
        /// against them.
        /// </summary>
        private readonly Dictionary<string, string> credentials = new Dictionary<string, string>()
                                                                      {
                                                                          { "SysAdmin", "" },
                                                                          { "Admin", "" },
                                                                          { "Organist", "" },
                                                                          { "Gæst", "" },
                                                                      };
        
        public event EventHandler AdgangsKoder;
        #endregion

        /// <summary>
        /// This maps each command staged by Write to whether the device has fetched it yet. It is
        /// cleared only when every entry is true, so until the whole batch completes, staging any
        /// of those commands again throws.
        /// </summary>
        private readonly Dictionary<byte, bool> writeCommandsCompleted;

        #region Protocol Version Guard
        /// <summary>
        /// The method only acts the first time. Once a parser exists, later calls, including a
        /// different version in a later command 1 frame, are ignored. Besides choosing the parser,
        /// it swaps responseArray for the parser's own CommandArray, so arrays passed to the
        /// constructor are no longer used after this point.
        /// </summary>
        public void ParseProtocolVersion(byte protocolVersion = 13)
        {
            if (parser != null) return;

            Log.DebugFormat("Xport Protocol Version : {0}", protocolVersion);
            parser = XportParserProvider.Create(protocolVersion);
            responseArray = parser.CommandArray;
            InterfaceVersion = parser.InterfaceVersion;
        }

        #endregion

        #region Temperaturer
        public ushort TemperaturSkib { get; set; }

        public ushort TemperaturKor { get; set; }

        public ushort TemperaturOrgel { get; set; }

        public ushort TemperaturVåbenhus { get; set; }
        public ushort TemperaturPlanovne { get; set; }
        public short TemperaturSkibSigned { get; set; }

        public short TemperaturKorSigned { get; set; }

        public short TemperaturOrgelSigned { get; set; }

        public short TemperaturVåbenhusSigned { get; set; }
        public short TemperaturPlanovneSigned { get; set; }
        public short TemperaturUdeSigned { get; set; }

        public byte Fugtighed { get; set; }

        public byte TermostatSkib { get; set; }

        public byte TermostatKor { get; set; }

        public byte TermostatOrgel { get; set; }

        public byte TermostatVåbenhus { get; set; }

        public byte TermostatGrundvarme { get; set; }
        public event EventHandler Temperatur;
        #endregion

        #region Tid
        public byte TidMinutter { get; set; }
        public byte TidTimer { get; set; }
        public byte TidMånedsdag { get; set; }
        public byte TidMåned { get; set; }
        public byte TidÅr { get; set; }
        public event EventHandler Tid;
        #endregion

        #region Status
        public byte StatusByte { get; set; }
        public event EventHandler Status;
        public List<TimerData> TimerList { get { return timerDataList; } }
        public event EventHandler Timers;
        #endregion

        #region Timere
        /// <summary>
        /// There are nine fixed slots with Ids 0 to 8. SetTimers looks entries up with Single, so a
        /// parsed timer Id outside this range throws, and ProcessFrame treats that as a failure and
        /// closes the connection.
        /// </summary>
        private readonly List<TimerData> timerDataList = new List<TimerData>()
                                                             {
                                                                 new TimerData() { Id = 0 },
                                                                 new TimerData() { Id = 1 },
                                                                 new TimerData() { Id = 2 },
                                                                 new TimerData() { Id = 3 },
                                                                 new TimerData() { Id = 4 },
                                                                 new TimerData() { Id = 5 },
                                                                 new TimerData() { Id = 6 },
                                                                 new TimerData() { Id = 7 },
                                                                 new TimerData() { Id = 8 },
                                                             };
        #endregion

        #region Konfiguration
        public string KirkeNavn { get; set; }

        public byte HeatingTime { get; set; }

        public byte BufferTime { get; set; }

        public byte PulseCountHigh { get; set; }

        public byte PulseCountLow { get; set; }

        public byte PulseCountLow1 { get; set; }

        public byte PulseCountLow2 { get; set; }

        public byte PulseLength { get; set; }

        public byte PulseHighTime { get; set; }

        public byte UseExternalCalendar { get; set; }

        public byte ControllerVersionMajor { get; set; }

        public byte ControllerVersionMinor { get; set; }

        public byte DisplayVersionMajor { get; set; }

        public byte DisplayVersionMinor { get; set; }

        public string ControllerType { get; set; }

        public byte Mode { get; set; }

        public event EventHandler Konfiguration;
        public event EventHandler Modules;
        public byte VentilationEnabled { get; set; }
        public byte DisplaySelection { get; set; }
        public byte ControllerVersion { get; set; }
        public byte ControllerRevision { get; set; }
        public byte ControllerServices { get; set; }
        public byte ControllerBase { get; set; }
        public byte ControllerProtocolControllerDisplay { get; set; }
        public string DisplayType { get; set; }
        public byte DisplayVersion { get; set; }
        public byte DisplayRevision { get; set; }
        public byte DisplayServices { get; set; }
        public byte DisplayProtocolControllerDisplay { get; set; }
        public string SensorType { get; set; }
        public byte SensorVersion { get; set; }
        public byte SensorRevision { get; set; }
        public byte SensorServices { get; set; }
        public byte PulseCountPlanovn { get; set; }
        public byte RelativFugtighedUde { get; set; }
        #endregion

        /// <summary>
        /// Gets the count of bytes for a protocol message without parsable bytes.
        /// </summary>
        private int AdditionalProtocolBytes { get { return 5; } }
        public byte SystemMode { get; set; }
        public byte SystemModeEnable { get; set; }

        public byte ControllerProtocolControllerXport { get; set; }

        #region Constructors
        /// <summary>
        /// A null map is rejected with ArgumentOutOfRangeException. The constructor does not
        /// connect; Connect must be called afterwards. It also starts the first cycle wait, so
        /// Ready fires once commands 200 to 206 have all been received.
        /// </summary>
        public XportConnection(Dictionary<byte, byte[]> responseArray, int tcpKeepAliveTime = 0)
        {
            if (responseArray == null)
            {
                throw new ArgumentOutOfRangeException("responseArray");
            }

            if (tcpKeepAliveTime < 0)
            {
                throw new ArgumentOutOfRangeException("tcpKeepAliveTime");
            }

            this.tcpKeepAliveTime = tcpKeepAliveTime;

            // Register raising events by default
            // to prevent NullReferenceExceptions
            Closed += (sender, args) => { };
            Activity += (sender, i) => { };
            Ready += (sender, args) => { };

            // Initialize receiving data structures
            rxEventArgs = new SocketAsyncEventArgs();
            rxEventArgs.SetBuffer(rxEventBuffer, 0, rxEventBuffer.Length);
            // Completed fires only for receives that finish asynchronously. StartReceiving handles
            // the synchronous case itself.
            rxEventArgs.Completed += ProcessReceive;

            // Set the read map
            this.responseArray = responseArray;

            // Clear the receiving buffer
            for (var i = 0; i < rxFrameBuffer.Count; i++)
            {
                rxFrameBuffer[i] = RS_CLEAR;
            }

            writeCommandsCompleted = new Dictionary<byte, bool>();

            allKnownCommands = new List<byte>() { 0, 1, 100, 101, 102, 103, 104, 105, 106, 200, 201, 202, 203, 204, 205, 206 };
            knownControlCommands = new List<byte>() { 0, 1 };
            knownReadCommands = new List<byte>() { 100, 101, 102, 103, 104, 105, 106 };
            knownWriteCommands = new List<byte>() { 200, 201, 202, 203, 204, 205, 206 };

            // Only Closed, Activity and Ready get empty default handlers. Events such as LockGui,
            // Temperatur or Status are invoked directly, so they need a subscriber before frames
            // or writes trigger them.
            Action waitingDoneCallback = () =>
            {
                Ready(this, new EventArgs());
            };

            WaitForCycleToComplete(waitingDoneCallback, knownWriteCommands);
        }

        #endregion

        /// <summary>
        /// Writes the given commands.
        /// </summary>
        public void Write(Dictionary<byte, byte[]> commands)
        {
            // Nothing is sent on the socket here. Values are copied into responseArray and reach
            // the device only when it sends the matching read command, which the read branch of
            // ProcessIncomming answers.
            LockGui(this, new EventArgs());

            foreach (var command in commands)
            {
                if (command.Key == 100)
                {
                    Log.DebugFormat("Sending cmd={0} {1}", command.Key, string.Join(" ", command.Value));
                }

                byte[] dest;
                // Each value is copied over the start of the existing array for that key. A value
                // longer than the target array makes Array.Copy throw, and a key without an array
                // throws before it is registered.
                if (responseArray.TryGetValue(command.Key, out dest))
                {
                    Array.Copy(command.Value, dest, command.Value.Length);
                }
                else
                {
                    throw new Exception("no command array");
                }

                // Registering the key as pending means the read echo for it later clears the lock
                // byte. The same key appearing again before the batch completes throws.
                RegisterWriteCommand(command.Key);
            }

            // This event fires once the values are staged, before the device has fetched them.
            // ReleaseGui marks the point after a full cycle of data commands has come back.
            WriteComplete(this, new EventArgs());

            // Starting a new wait clears gottenCommands, so only commands 200 to 206 that arrive
            // after this call count toward releasing the GUI. Any wait still pending, such as the
            // constructor's Ready wait, is replaced.
            WaitForCycleToComplete(() => { ReleaseGui(this, new EventArgs()); }, knownWriteCommands);
        }

        /// <summary>
        /// Connects to the given xport endpoint.
        /// </summary>
        /// <param name="endpoint">
        /// The endpoint.
        /// String instance containing the hostname (iii.iii.iii.iii) or IP-address of the xport device.
        /// </param>
        /// <param name="port">The port number of the xport to connect to.</param>
        public void Connect(string endpoint, int port)
        {
            // If the endpoint cannot be turned into an address, the method returns without
            // creating a socket, without receiving and without setting PortNumber.
            var ipAddress = endpoint.ToIPAddress(false);

            if (ipAddress == null)
            {
                return;
            }

            var remoteEP = new IPEndPoint(ipAddress, port);

            socket = new Socket(remoteEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.NoDelay = true;

            // Keep-alive is applied only for a positive value, because the constructor rejects
            // negative ones.
            if (tcpKeepAliveTime != 0)
            {
                socket.EnableKeepAlive((uint)tcpKeepAliveTime);
            }

            socket.Connect(ipAddress, port);

            // The first receive is posted right after connecting, and ProcessReceive then posts
            // each following receive itself.
            StartReceiving();

            PortNumber = port;
        }

        /// <summary>
        /// Starts receiving command from the XPort.
        /// </summary>
        public void StartReceiving()
        {
            // ReceiveAsync returns false when data is already available and the operation
            // completed synchronously. In that case Completed is not raised, so ProcessReceive has
            // to be called here.
            var pending = socket.ReceiveAsync(rxEventArgs);
            if (!pending)
            {
                ProcessReceive(this, rxEventArgs);
            }
        }

        /// <summary>
        /// The key is added as not yet completed, and LockGui is raised once for each registered
        /// command on top of the one raised at the start of Write.
        /// </summary>
        private void RegisterWriteCommand(byte cmd)
        {
            if (writeCommandsCompleted.ContainsKey(cmd))
            {
                throw new Exception(String.Format("Cmd {0} is already in list.", cmd));
            }

            this.writeCommandsCompleted.Add(cmd, false);
            LockGui(this, new EventArgs());
        }

        /// <summary>
        /// Processes the incoming bytes.
        /// </summary>
        /// <param name="frameBytes">The frame bytes.</param>
        public void ProcessIncomming(byte[] frameBytes)
        {
            // Per call, the method handles at most one frame. It appends the new bytes, drops
            // leading bytes until a start byte, waits if the frame is incomplete, and discards the
            // frame if the EOF or checksum is wrong. It then dispatches the valid frame by command
            // number.
            if (Log.IsTraceEnabled)
            {
                Log.TraceFormat("RX: {0}", frameBytes.ToHexString());    
            }

            rxFrameBuffer.AddRange(frameBytes);

            // Check if we have enough bytes for a valid message
            // Minimum bytes for a valid message is <AdditionalProtocolBytes>
            if (rxFrameBuffer.Count >= AdditionalProtocolBytes)
            {
                // Discard bytes until a start of frame
                while ((rxFrameBuffer.Count >= AdditionalProtocolBytes) && (rxFrameBuffer[0] != StartOfFrame))
                {
                    // Leading bytes are removed one at a time. For example, FF FF 02 C9 00 loses
                    // two bytes and leaves 3, which is under 5, so the method returns and keeps
                    // those 3 bytes for the next receive.
                    rxFrameBuffer.RemoveAt(0);

                    // Ensure received bytes isn't less then valid length
                    if (rxFrameBuffer.Count < AdditionalProtocolBytes)
                    {
                        return;
                    }
                }

                // Check start of frame
                var sof = rxFrameBuffer[0];

                if (sof != StartOfFrame)
                {
                    return;
                }

                // Extract the length of this frame
                var frameLength = rxFrameBuffer[2];

                // Ensure received bytes isn't less then expected message length
                if (rxFrameBuffer.Count < (frameLength + AdditionalProtocolBytes))
                {
                    // The frame is incomplete, so it stays buffered. A length byte of 6, for
                    // instance, needs 11 buffered bytes before the frame is examined.
                    return;
                }

                // Check end of frame
                var eof = rxFrameBuffer[frameLength + 4];

                // When the EOF is wrong, the whole span the length byte claims is discarded, and
                // validation resumes on the next call.
                if (eof != EndOfFrame)
                {
                    rxFrameBuffer.RemoveRange(0, frameLength + AdditionalProtocolBytes);
                    return;
                }

                // Extract the frames checksum value
                var checksum = rxFrameBuffer[frameLength + 3];

                // Calculate message checksum value
                byte calculated = 0x00;
                // The checksum is the byte-wrapping sum of command, length and payload. For
                // command 0xC9 with length 2 and payload 10 20, the sum is 0xC9+0x02+0x10+0x20 =
                // 0xFB. A sum over 255 keeps only its low byte.
                for (var i = 1; i <= frameLength + 2; i++)
                {
                    calculated += rxFrameBuffer[i];
                }

                // A frame with a bad checksum is dropped whole, just like a frame with a bad EOF.
                if (calculated != checksum)
                {
                    rxFrameBuffer.RemoveRange(0, frameLength + AdditionalProtocolBytes);
                    return;
                }
            }

            // Process message
            if (rxFrameBuffer.Count >= AdditionalProtocolBytes)
            {
                // Gets the command from the message
                var command = rxFrameBuffer[1];

                // Get the number of bytes for the message
                var commandBytesCount = rxFrameBuffer[2];

                // Handle activity
                HandleActivity(command);

                // Get the message bytes
                var response = rxFrameBuffer.GetRange(3, commandBytesCount);

                // Remove the message
                rxFrameBuffer.RemoveRange(0, commandBytesCount + AdditionalProtocolBytes);

                // The command is recorded before any early return below, so skipped frames still
                // count toward the cycle wait.
                gottenCommands.Add(command);
                
                // Commands 0 and 1 are control frames, 100 to 198 are device requests for staged
                // data, and 200 to 255 carry device data. Any other number falls through without
                // effect.
                switch (command)
                {
                    // Control commands
                    case 0x00:
                        // Command 0 is answered with an empty frame of command 0. Its checksum is
                        // 0 because command and length are both 0.
                        Send(new List<byte>
                                 {
                                     StartOfFrame,
                                     0x00,
                                     0x00,
                                     0x00,
                                     EndOfFrame,
                                 }.ToArray());
                        break;
                    case 0x01:
                        // Command 1 must carry exactly one payload byte, the protocol version. Any
                        // other count throws, and ProcessFrame then closes the connection.
                        if (response.Count != 1)
                        {
                            throw new Exception("apl count not 0");
                        }

                        ParseProtocolVersion(response[0]);
                        break;
                    // Enumerable.Range(0x64, 0x63) covers 100 to 198, the request range.
                    // Enumerable.Range(0xC8, 0x63) covers 200 to 298, which for a byte means 200
                    // to 255.
                    default:
                        // Read commands
                        if (Enumerable.Range(0x64, 0x63).Contains(command))
                        {
                            byte[] dest;

                            if (responseArray.TryGetValue(command, out dest))
                            {
                                // The payload bytes overwrite the start of the stored array, and
                                // the rest keep what Write or the data handlers stored. An empty
                                // request is therefore answered with the stored array unchanged. A
                                // payload longer than the array throws IndexOutOfRangeException,
                                // which ProcessFrame reports through InitalProcessingFailed.
                                for (var i = 0; i < commandBytesCount; i++)
                                {
                                    dest[i] = response[i];
                                }

                                // The reply echoes the whole stored array under the same command
                                // number, framed like incoming frames.
                                var toSend = new List<byte>()
                                                 {
                                                     StartOfFrame, 
                                                     command, 
                                                     (byte)dest.Length
                                                 };
                                toSend.AddRange(dest);
                                // The checksum uses the same rule as incoming frames: command plus
                                // length plus every payload byte, wrapping at 256.
                                var checksum = (byte)(command + (byte)dest.Length);
                                for (var i = 0; i < dest.Length; i++)
                                {
                                    checksum += dest[i];
                                }

                                toSend.Add(checksum);
                                toSend.Add(EndOfFrame);

                                var toSendArray = toSend.ToArray();
                                Send(toSendArray);

                                // RegisterWriteComplete is true only for a command staged by
                                // Write. Its lock byte is then set to 0x00, which lets the
                                // matching data command (this number + 100) update the slot again.
                                if (RegisterWriteComplete(command))
                                {
                                    Log.DebugFormat("Registering command {0} done writing to xport.", command);

                                    // write complete (manual write/read)
                                    // reset the write protection lock field
                                    responseArray[command][0] = 0x00;

                                    if (command == 100)
                                    {
                                        Log.DebugFormat("RegisterWriteComplete cmd=100 {0}", string.Join(" ", toSendArray));
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception(string.Format("command {0} not supported.", command));
                            }
                        }
                        else if (Enumerable.Range(0xC8, 0x63).Contains(command))
                        {
                            // A data frame can arrive before any command 1. In that case a
                            // version-13 parser is created, which also replaces responseArray.
                            if (parser == null)
                            {
                                ParseProtocolVersion(13);
                            }

                            // Data command numbers are 100 above the request slot they share in
                            // responseArray. For example, 0xC8 (200) uses slot 100 and 0xCD (205)
                            // uses slot 105.
                            var cmd = command - 0x64;

                            // While the user is editing, incoming data is dropped after being
                            // recorded, and the cycle check below is skipped for this frame.
                            if (IsEditing)
                            {
                                return;
                            }

                            byte[] dest;

                            // A data command without a matching request slot throws, and
                            // ProcessFrame then closes the connection.
                            if (responseArray.TryGetValue((byte)cmd, out dest))
                            {
                                var byteArray = response.ToArray();

                                if (command == 0xC8)
                                {
                                    // A lock byte of 0x01 means staged values are waiting for the
                                    // device to fetch them, so device data for this slot is
                                    // ignored to keep them from being overwritten. This also skips
                                    // the cycle check for this frame.
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }
                                    var result = parser.Parse(command, byteArray);

                                    // Interface versions up to 15 deliver unsigned temperatures.
                                    // Version 16 and above deliver signed ones plus
                                    // TemperaturUdeSigned and RelativFugtighedUde, so only one of
                                    // the two property sets is updated.
                                    if (parser.InterfaceVersion <= 15)
                                    {
                                        TemperaturSkib = result.TemperaturSkib;
                                        TemperaturKor = result.TemperaturKor;
                                        TemperaturOrgel = result.TemperaturOrgel;
                                        TemperaturVåbenhus = result.TemperaturVåbenhus;
                                        TemperaturPlanovne = result.TemperaturPlanovne;
                                    }
                                    else if (parser.InterfaceVersion >= 16)
                                    {
                                        TemperaturSkibSigned = result.TemperaturSkibSigned;
                                        TemperaturKorSigned = result.TemperaturKorSigned;
                                        TemperaturOrgelSigned = result.TemperaturOrgelSigned;
                                        TemperaturVåbenhusSigned = result.TemperaturVåbenhusSigned;
                                        TemperaturPlanovneSigned = result.TemperaturPlanovneSigned;
                                        TemperaturUdeSigned = result.TemperaturUdeSigned;
                                        RelativFugtighedUde = result.RelativFugtighedUde;
                                    }

                                    Fugtighed = result.Fugtighed;
                                    TermostatSkib = result.TermostatSkib;
                                    TermostatKor = result.TermostatKor;
                                    TermostatOrgel = result.TermostatOrgel;
                                    TermostatVåbenhus = result.TermostatVåbenhus;
                                    TermostatGrundvarme = result.TermostatGrundvarme;

                                    // The thermostat values are copied into the request slot so
                                    // that the next echo for command 100 returns the device's
                                    // current settings, and not stale ones.
                                    responseArray[(byte)cmd][1] = result.TermostatSkib;
                                    responseArray[(byte)cmd][2] = result.TermostatKor;
                                    responseArray[(byte)cmd][3] = result.TermostatOrgel;
                                    responseArray[(byte)cmd][4] = result.TermostatVåbenhus;
                                    responseArray[(byte)cmd][5] = result.TermostatGrundvarme;

                                    Temperatur(this, new EventArgs());
                                }
                                else if (command == 0xC9)
                                {
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }
                                    var result = parser.Parse(command, byteArray);

                                    TidMinutter = result.TidMinutter;
                                    TidTimer = result.TidTimer;
                                    TidMånedsdag = result.TidMånedsdag;
                                    TidMåned = result.TidMåned;
                                    TidÅr = result.TidÅr;

                                    // The received time fields are written back into slot 101 for
                                    // the same reason, keeping the next echo consistent with the
                                    // device.
                                    responseArray[(byte)cmd][1] = result.TidMinutter;
                                    responseArray[(byte)cmd][2] = result.TidTimer;
                                    responseArray[(byte)cmd][3] = result.TidMånedsdag;
                                    responseArray[(byte)cmd][4] = result.TidMåned;
                                    responseArray[(byte)cmd][5] = result.TidÅr;

                                    Tid(this, new EventArgs());
                                }
                                else if (command == 0xCA)
                                {
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }
                                    var result = parser.Parse(command, byteArray);

                                    StatusByte = result.StatusByte;
                                    // SystemMode and SystemModeEnable exist only from interface
                                    // version 16. Only StatusByte is mirrored into slot 102.
                                    if (parser.InterfaceVersion >= 16)
                                    {
                                        SystemMode = result.SystemMode;
                                        SystemModeEnable = result.SystemModeEnable;
                                    }

                                    // Update reponsearray for use in next writing operation
                                    responseArray[(byte)cmd][1] = result.StatusByte;

                                    // Command Consumers will now fetch the values from the connection				
                                    Status(this, new EventArgs());
                                }
                                else if (command == 0xCB)
                                {
                                    //Timere
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }

                                    if (parser == null)
                                    {
                                        throw new Exception("parser");
                                    }
                                    var result = parser.Parse(command, byteArray);

                                    // Timer data from 0xCB updates timerDataList without raising
                                    // Timers, while 0xCE raises Timers after the same update.
                                    SetTimers(command, result);
                                }
                                else if (command == 0xCC)
                                {
                                    //Adgangskoder
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }
                                    // The parsed passwords update both the credentials map used by
                                    // Login and the public properties. Nothing is written back to
                                    // slot 104.
                                    var result = parser.Parse(command, byteArray);
                                    this.credentials["SysAdmin"] = result.PasswordSysAdmin;
                                    this.credentials["Admin"] = result.PasswordAdmin;
                                    this.credentials["Organist"] = result.PasswordOrganist;
                                    this.credentials["Gæst"] = result.PasswordGæst;
                                    this.PasswordSysAdmin = result.PasswordSysAdmin;
                                    this.PasswordAdmin = result.PasswordAdmin;
                                    this.PasswordOrganist = result.PasswordOrganist;
                                    this.PasswordGæst = result.PasswordGæst;


                                    AdgangsKoder(this, new EventArgs());
                                }
                                else if (command == 0xCD)
                                {
                                    //Konfiguration
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }
                                    var result = parser.Parse(command, byteArray);                                    
                                    KirkeNavn = result.KirkeNavn;
                                    HeatingTime = result.HeatingTime;
                                    BufferTime = result.BufferTime;
                                    ControllerVersionMajor = result.ControllerVersionMajor;
                                    ControllerVersionMinor = result.ControllerVersionMinor;
                                    DisplayVersionMajor = result.DisplayVersionMajor;
                                    DisplayVersionMinor = result.DisplayVersionMinor;
                                    ControllerType = result.ControllerType;
                                    DisplaySelection = result.DisplaySelection;
                                    PulseCountPlanovn = result.PulseCountPlanovn;
                                    Mode = result.Mode;

                                    // The pulse fields depend on the exact interface version: 13
                                    // and 14 use high/low counts, 15 adds the split counts and
                                    // timing fields, and 16 adds VentilationEnabled as well. Other
                                    // versions set only the common fields above.
                                    if (parser.InterfaceVersion == 13 || parser.InterfaceVersion == 14)
                                    {
                                        PulseCountHigh = result.PulseCountHigh;
                                        PulseCountLow = result.PulseCountLow;
                                    }
                                    if (parser.InterfaceVersion == 15)
                                    {
                                        PulseCountLow1 = result.PulseCountLow1;
                                        PulseCountLow2 = result.PulseCountLow2;
                                        PulseLength = result.PulseLength;
                                        PulseHighTime = result.PulseHighTime;
                                        UseExternalCalendar = result.UseExternalCalendar;
                                    }
                                    if (parser.InterfaceVersion == 16)
                                    {
                                        PulseCountLow1 = result.PulseCountLow1;
                                        PulseCountLow2 = result.PulseCountLow2;
                                        PulseLength = result.PulseLength;
                                        PulseHighTime = result.PulseHighTime;
                                        UseExternalCalendar = result.UseExternalCalendar;
                                        VentilationEnabled = result.VentilationEnabled;
                                        PulseCountPlanovn = result.PulseCountPlanovn;
                                    }

                                    Konfiguration(this, new EventArgs());
                                }
                                else if (command == 0xCE)
                                {
                                    //Timere
                                    if (responseArray[(byte)cmd][0] == 0x01)
                                    {
                                        return;
                                    }
                                    if (parser == null)
                                    {
                                        throw new Exception("parser");
                                    }
                                    var result = parser.Parse(command, byteArray);

                                    SetTimers(command, result);
                                    Timers(this, new EventArgs());
                                }
                                else if (command == 0xCF)
                                {
                                    // Unlike the other data commands, 0xCF has no lock-byte check
                                    // and is parsed whenever its slot exists. Its module details
                                    // are copied only for interface version 16, but Modules is
                                    // raised in every case.
                                    if (parser == null)
                                    {
                                        throw new Exception("parser");
                                    }
                                    var result = parser.Parse(command, byteArray);

                                    if (InterfaceVersion == 16)
                                    {
                                        this.DisplaySelection = result.DisplaySelection;
                                                    this.ControllerType = result.ControllerType;
                                                    this.ControllerVersion = result.ControllerVersion;
                                                    this.ControllerRevision = result.ControllerRevision;
                                                    this.ControllerServices = result.ControllerServices;
                                                    this.ControllerBase = result.ControllerBase;
                                                    this.ControllerProtocolControllerDisplay = result.ControllerProtocolControllerDisplay;
                                                    this.ControllerProtocolControllerXport = result.ControllerProtocolControllerXport;
                                                    this.DisplayType = result.DisplayType;
                                                    this.DisplayVersion = result.DisplayVersion;
                                                    this.DisplayRevision = result.DisplayRevision;
                                                    this.DisplayServices = result.DisplayServices;
                                                    this.DisplayProtocolControllerDisplay = result.DisplayProtocolControllerDisplay;
                                                    this.SensorType = result.SensorType;
                                                    this.SensorVersion = result.SensorVersion;
                                                    this.SensorRevision = result.SensorRevision;
                                                    this.SensorServices = result.SensorServices;
                                    }

                                    Modules(this, new EventArgs());
                                }
                            }
                            else
                            {
                                throw new Exception(string.Format("command {0} not supported.", command));
                            }

                            // The cycle wait completes when every awaited command appears in
                            // gottenCommands, in any order. The callback runs once, and the flag
                            // prevents repeats until the next WaitForCycleToComplete.
                            if (waitingForCompleteCycle)
                            {
                                var gottenAll = true;

                                foreach (var waitForKnownArrivedCommand in waitForKnownWriteCommands)
                                {
                                    if (!gottenCommands.Contains(waitForKnownArrivedCommand))
                                    {
                                        gottenAll = false;
                                    }
                                }

                                if (gottenAll)
                                {
                                    waitingForCompleteCycle = false;
                                    waitForCycleCompleteCallback();
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Activity receives 0 for command 0, the command itself for 100 to 198, and command - 100
        /// for 200 and up, so 201 and 101 both report as 101. Command 1 raises nothing.
        /// </summary>
        private void HandleActivity(byte cmd)
        {
            // 0..99 command range
            if (cmd == 0x00)
            {
                Activity(this, cmd);
            }
            else if (Enumerable.Range(100, 99).Contains(cmd))
            {
                Activity(this, cmd);
            }
            else if (Enumerable.Range(200, 99).Contains(cmd))
            {
                Activity(this, cmd - 100);
            }
        }

        /// <summary>
        /// Each parsed entry replaces the Data of the slot with the same Id. Slots missing from the
        /// result keep their previous data.
        /// </summary>
        private void SetTimers(byte cmd, XportParsableValuesDto result)
        {
            foreach (var timer in result.TimerDataEntries)
            {
                this.timerDataList.Single(x => x.Id == timer.Id).Data = timer.Data;
                Log.DebugFormat("SetTimers -> result.TimerDataEntries: {0} {1} {2} {3}", cmd, timer.Id, timer.Data.ToHexString(), timer.Data.Length);
            }
        }

        /// <summary>
        /// The method sets up a new wait and throws away any wait in progress along with its
        /// callback. Clearing gottenCommands means only arrivals after this call are counted.
        /// </summary>
        private void WaitForCycleToComplete(Action callback, IEnumerable<byte> waitForGivenWriteCommandsToArrive)
        {
            waitForKnownWriteCommands = waitForGivenWriteCommandsToArrive.ToList();
            waitForCycleCompleteCallback = callback;
            gottenCommands.Clear();

            waitingForCompleteCycle = true;
        }

        /// <summary>
        /// This marks a staged command as fetched and returns true only if it had been staged. When
        /// no entries remain false, the map is cleared. For example, after Write of 100 and 101, a
        /// request for 100 leaves the map in place, and a request for 101 then clears it.
        /// </summary>
        private bool RegisterWriteComplete(byte cmd)
        {
            if (writeCommandsCompleted.ContainsKey(cmd))
            {
                writeCommandsCompleted[cmd] = true;

                var notCompleted = writeCommandsCompleted.Where(x => x.Value == false);

                if (!notCompleted.Any())
                {
                    writeCommandsCompleted.Clear();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks run in a fixed order: the master password from settings, whose type is "Godmode",
        /// then the credentials received from the device, then the SysAdmin password from settings.
        /// The first match sets LoggedInUserType and returns true, and failure leaves
        /// LoggedInUserType unchanged.
        /// </summary>
        public bool Login(string type, string password)
        {
            if (!string.IsNullOrEmpty(Settings.Default.MasterPassword) && password == Settings.Default.MasterPassword)
            {
                this.LoggedInUserType = "Godmode";
                return true;
            }

            if (this.credentials.ContainsKey(type) && this.credentials[type] == password)
            {
                this.LoggedInUserType = type;
                return true;
            }
            if (type == "SysAdmin" && !string.IsNullOrEmpty(Settings.Default.SysAdminPassword) && password == Settings.Default.SysAdminPassword)
            {
                this.LoggedInUserType = type;
                return true;
            }
            return false;
        }

        #region Receiving Data
        /// <summary>
        /// This is the completion handler for every receive. A receive of zero bytes (the peer
        /// closed) or one with a socket error closes the connection and raises Closed. Otherwise
        /// the chunk is processed according to receivingState and the next receive is posted.
        /// </summary>
        private void ProcessReceive(object sender, SocketAsyncEventArgs e)
        {
            // Reading received bytes to the end of the operation
            if ((e.BytesTransferred > 0) && (e.SocketError == SocketError.Success))
            {
                // The bytes are copied out because rxEventBuffer is reused by the next receive.
                var data = new byte[e.BytesTransferred];
                Buffer.BlockCopy(e.Buffer, e.Offset, data, 0, e.BytesTransferred);

                switch (receivingState)
                {
                    #region RS_CLEAR
                    // In the clear state, a chunk longer than 5 bytes is dropped without parsing.
                    // Only a chunk of at most 5 bytes, such as the 5-byte command 0 frame,
                    // switches to receiving and is parsed.
                    case RS_CLEAR:
                        {
                            // Discarding any data received that's more than 3 double words long
                            if (e.BytesTransferred > 5)
                            {
                                Log.InfoFormat("rx-buffer: clear");
                            }
                            else
                            {
                                receivingState = RS_RECEIVE;

                                Log.InfoFormat("rx-buffer: receive");
                                if (!ProcessFrame(data))
                                {
                                    receivingState = RS_CLEAR;
                                }
                            }
                        }

                        break;
                    #endregion RS_CLEAR

                    #region RS_RECEIVE
                    // Every chunk is parsed in this state. A processing failure returns the state
                    // to clear, so the next data must again start with a short chunk.
                    case RS_RECEIVE:
                        {
                            if (!ProcessFrame(data))
                            {
                                receivingState = RS_CLEAR;
                            }
                        }

                        break;
                    #endregion RS_RECEIVE
                }

                // Once ProcessFrame has closed the socket, posting another receive throws
                // ObjectDisposedException, and that ends the receive loop here.
                try
                {
                    StartReceiving();
                }
                catch (ObjectDisposedException)
                {
                    // Receiving is finished by closing the socket
                    // Releasing the thread
                    this.StoppedReceiving();
                    receivingState = RS_CLEAR;
                }
            }
            else
            {
                // Closed by remote peer or socket error
                // Releasing the thread
                this.StoppedReceiving();
                receivingState = RS_CLEAR;
            }
        }

        /// <summary>
        /// The return value is false when processing threw, and by then the connection has already
        /// been closed and Closed raised. IndexOutOfRangeException also raises
        /// InitalProcessingFailed, and any other exception is logged as an error.
        /// </summary>
        private bool ProcessFrame(byte[] frameBuffer)
        {
            try
            {
                ProcessIncomming(frameBuffer);
            }
            catch (IndexOutOfRangeException e)
            {
                Log.Info(e);

                this.StoppedReceiving();

                InitalProcessingFailed(this, new EventArgs());

                return false;
            }
            catch (Exception e)
            {
                Log.Error("Unhandled exception caught. Closing the connection", e);
                
                // Receiving is finished by closing the socket
                // Releasing the thread
                this.StoppedReceiving();

                return false;
            }

            return true;
        }

        /// <summary>
        /// The socket is closed before Closed is raised, so handlers see an already closed
        /// connection.
        /// </summary>
        private void StoppedReceiving()
        {
            // Close connection
            Close();

            // Alert no longer receiving
            Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sending is a blocking call on the receive thread. A disposed instance sends nothing, and
        /// a SocketException closes the socket without raising Closed.
        /// </summary>
        private void Send(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (IsDisposed)
            {
                return;
            }

            try
            {
                Log.TraceFormat("TX: {0}", data.ToHexString());

                this.socket.Send(data);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
                // Socket error, close connection
                Close();
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void Close()
        {
            // Shutdown errors are ignored because the socket may already be shut down or disposed,
            // and Close is still called afterwards.
            try
            {
                // Disallow further sending and receiving
                this.socket.Shutdown(SocketShutdown.Both);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
                // Socket error - Already closed
            }

            // Close the socket
            this.socket.Close();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Managed cleanup runs only when disposing. Removing the handler stops further Completed
        /// callbacks from reaching ProcessReceive.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            // Skip if not disposing
            if (!disposing)
            {
                return;
            }

            // Removing the socket
            this.socket?.Dispose();

            // Removing the receiving structure
            this.rxEventArgs.Completed -= this.ProcessReceive;
            this.rxEventArgs = null;
        }
        #endregion Dispose
    }
}
