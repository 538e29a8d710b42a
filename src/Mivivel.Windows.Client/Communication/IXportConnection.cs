/*
 * Declares the connection to an xport device as the client uses it: connect, log in, read decoded
 * values through properties and send changes with Write. Every event but Activity carries no data,
 * so a handler reads the properties it needs once its event fires. MainWindow hands Ready,
 * LockGui, ReleaseGui and Closed to Dispatcher.Invoke before touching controls, and handlers
 * elsewhere that touch WPF controls should do the same.
 */
using System;
using System.Collections.Generic;
using Mivivel.Shared.Parser;

namespace Mivivel.Windows.Client.Communication
{
    /// <summary>
    /// The xport connection as the views and the start use it.
    /// </summary>
    public interface IXportConnection
    {
        event EventHandler Closed;
        event EventHandler<int> Activity;
        event EventHandler Ready;
        event EventHandler LockGui;
        event EventHandler WriteComplete;
        event EventHandler ReleaseGui;
        event EventHandler InitalProcessingFailed;
        int InterfaceVersion { get; }
        IXPortParserIcdParser Parser { get; }
        string LoggedInUserType { get; }
        int PortNumber { get; }
        /// <summary>
        /// The one settable property; everything else is read-only to callers, whose changes reach
        /// the device only through Write.
        /// </summary>
        bool IsEditing { get; set; }
        string PasswordSysAdmin { get; }
        string PasswordAdmin { get; }
        string PasswordOrganist { get; }
        string PasswordGæst { get; }
        event EventHandler AdgangsKoder;
        /// <summary>
        /// Temperatures come in two forms, ushort and short, for the same five places; the outdoor
        /// temperature has only the signed form.
        /// </summary>
        ushort TemperaturSkib { get; }
        ushort TemperaturKor { get; }
        ushort TemperaturOrgel { get; }
        ushort TemperaturVåbenhus { get; }
        ushort TemperaturPlanovne { get; }
        short TemperaturSkibSigned { get; }
        short TemperaturKorSigned { get; }
        short TemperaturOrgelSigned { get; }
        short TemperaturVåbenhusSigned { get; }
        short TemperaturPlanovneSigned { get; }
        short TemperaturUdeSigned { get; }
        byte Fugtighed { get; }
        byte TermostatSkib { get; }
        byte TermostatKor { get; }
        byte TermostatOrgel { get; }
        byte TermostatVåbenhus { get; }
        byte TermostatGrundvarme { get; }
        event EventHandler Temperatur;
        /// <summary>
        /// The device time comes as separate bytes, from minutes up to year, with no DateTime;
        /// turning them into a date is up to the caller.
        /// </summary>
        byte TidMinutter { get; }
        byte TidTimer { get; }
        byte TidMånedsdag { get; }
        byte TidMåned { get; }
        byte TidÅr { get; }
        event EventHandler Tid;
        byte StatusByte { get; }
        event EventHandler Status;
        List<TimerData> TimerList { get; }
        event EventHandler Timers;
        string KirkeNavn { get; }
        byte HeatingTime { get; }
        byte BufferTime { get; }
        byte PulseCountHigh { get; }
        byte PulseCountLow { get; }
        byte PulseCountLow1 { get; }
        byte PulseCountLow2 { get; }
        byte PulseLength { get; }
        byte PulseHighTime { get; }
        byte UseExternalCalendar { get; }
        byte ControllerVersionMajor { get; }
        byte ControllerVersionMinor { get; }
        byte DisplayVersionMajor { get; }
        byte DisplayVersionMinor { get; }
        string ControllerType { get; }
        event EventHandler Konfiguration;
        event EventHandler Modules;
        byte VentilationEnabled { get; }
        byte DisplaySelection { get; }
        byte ControllerVersion { get; }
        byte ControllerRevision { get; }
        byte ControllerServices { get; }
        byte ControllerBase { get; }
        byte ControllerProtocolControllerDisplay { get; }
        string DisplayType { get; }
        byte DisplayVersion { get; }
        byte DisplayRevision { get; }
        byte DisplayServices { get; }
        byte DisplayProtocolControllerDisplay { get; }
        string SensorType { get; }
        byte SensorVersion { get; }
        byte SensorRevision { get; }
        byte SensorServices { get; }
        byte PulseCountPlanovn { get; }
        byte RelativFugtighedUde { get; }
        byte SystemMode { get; }
        byte ControllerProtocolControllerXport { get; }
        /// <summary>
        /// Takes several commands at once, keyed by a byte command number, each with its own data;
        /// a Dictionary lets each command number appear only once per call.
        /// </summary>
        void Write(Dictionary<byte, byte[]> commands);
        void Connect(string endpoint, int port);
        /// <summary>
        /// Returns whether the type and password were accepted; MainWindow shows the main view on
        /// true and clears the password on false.
        /// </summary>
        bool Login(string type, string password);
    }
}
