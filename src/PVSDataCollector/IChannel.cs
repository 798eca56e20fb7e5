/*
 * Defines how a client picks a transport and which commands it can send over a connection.
 * ConnectProtocol names the transport. IChannel pairs open and close calls with command methods
 * that share their names and parameter types with ICommandSet operations, but it has no paged
 * First/Next variants. Unlike the command methods, these connection calls return a plain int, not
 * a MapiReturn.
 */
using System;
using System.Collections.Generic;

namespace PVSDataCollector
{
	/// <summary>
	/// None is declared first, so a default-initialized ConnectProtocol is None (value 0), not a
	/// real transport.
	/// </summary>
	public enum ConnectProtocol
	{
		None,
		PROTOCOL_HTTP,
		PROTOCOL_TCP,
		PROTOCOL_IPC
	};

	public interface IChannel
	{
		int openChannel(string hostname, int port, ConnectProtocol protocol);
		int openChannel(string hostname, int port, ConnectProtocol protocol, string username, string password, string domain);
		int closeChannel();
		/// <summary>
		/// Unlike in ICommandSet, out parameters follow the inputs here, and the same holds for
		/// every method below that has one.
		/// </summary>
		SoapServer.MapiReturn ExecuteAdd(string command, KeyValuePair<string, string>[] record, out string resultId);
		SoapServer.MapiReturn ExecuteDelete(string command, KeyValuePair<string, string>[] parameters);
		SoapServer.MapiReturn ExecuteGet(string command, KeyValuePair<string, string>[] parameters, string sortField, bool ascending, string[] fields, out KeyValuePair<string, string>[][] records);
		SoapServer.MapiReturn ExecuteInfo(string command, KeyValuePair<string, string>[] parameters, string[] fields, out KeyValuePair<string, string>[][] records);
		SoapServer.MapiReturn ExecuteRun(string command, KeyValuePair<string, string>[] parameters);
		SoapServer.MapiReturn ExecuteRunWithReturn(string command, KeyValuePair<string, string>[] parameters, out string rv);
		SoapServer.MapiReturn ExecuteRunByteArrayInput(string command, KeyValuePair<String,String>[] parameters, byte[] dataIn);
		SoapServer.MapiReturn ExecuteRunByteArrayOutput(string command, KeyValuePair<String, String>[] parameters, out byte[] dataOut);
		SoapServer.MapiReturn ExecuteSet(string command, KeyValuePair<string, string>[] parameters, KeyValuePair<string, string>[] fields);
		SoapServer.MapiReturn ExecuteSetList(string command, KeyValuePair<string, string>[] parameters, KeyValuePair<string, string>[][] records);
		SoapServer.MapiReturn ExecuteMacroSet(SoapServer.TransactionCommand[] commands);
		int KeepAlive(int data);

		String username { get; }
		String password { get; }
		String domain { get; }
		Boolean usingCredentials { get; }
	}
}
