/*
 * Sends output-file data to a local server over TCP and reads back a status string for each
 * request. Each request clears one reused memory buffer, writes an Int32 opcode and its payload,
 * sends the buffered bytes, then blocks for a single reply string. The expected order is: connect,
 * CreateMzDb, metadata and spectrum writes, then CloseSerializer. Two flags record how far that
 * sequence has got, and the write methods refuse to send anything before CreateMzDb has succeeded.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using log4net;
using ThermoAccess.Model;

#nullable enable

namespace ThermoAccess.Serialization; 

public class ServerSerializer
{

    private static readonly ILog s_log = LogManager.GetLogger(typeof(ThermoAccess));
    
    /// <summary>
    /// These are null until InitConnexion runs. The output stream and writer exist only after a
    /// connect has succeeded.
    /// </summary>
    private Socket?             _clientSocket;
    private bool                _isConnectionInit;
    private MemoryStream?       _outMemStream;
    private SerializationWriter? _writer;
    private MemoryStream?       _inMemoryStream;
    private SerializationReader? _reader;
    private bool                _isMzDbInit;

    /// <summary>
    /// The locally built refusal messages below start with the same "KO:" text.
    /// </summary>
    public const string ERROR_MSG_PREFIX = "KO:";
    public const string SUCCESS_MSG = "OK";
    public const int DEFAULT_SERVER_PORT = 8090;

    private const int OUT_BUFFER_CAPACITY = 4096;

    
    /// <summary>
    /// The length is cut to zero so that Send transmits only the new message. This requires an
    /// earlier successful connect, because the stream is created there.
    /// </summary>
    private void ResetOutputBuffer()
    {
        _outMemStream!.Position = 0;
        _outMemStream.SetLength(0);
    }

    public bool InitConnexion(int port)
    {
        // A new socket is created on every call, so the earlier one is closed first.
        _clientSocket?.Close();
        _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Makes up to ten immediate attempts with no pause between them; the loop stops as soon as
        // the socket reports Connected.
        int maxAttempts = 10; 
        int nbAttempts = 0; 
        _isConnectionInit = false;
        while (!_clientSocket.Connected && nbAttempts < maxAttempts)
        {
            try
            {
                nbAttempts++;
                s_log.Info($"Connection attempt  {nbAttempts}");
                _clientSocket.Connect(IPAddress.Loopback, port);
                // A fresh buffer and writer are made on each successful connect, replacing any
                // earlier ones.
                _outMemStream = new MemoryStream(OUT_BUFFER_CAPACITY);
                _writer = new SerializationWriter(_outMemStream); 
                _isConnectionInit = true;
            }
            catch (SocketException e)
            {
                s_log.Warn("Connection Failed : "+e.Message);
            }
        }
        return _isConnectionInit;
    }
    
    public bool CreateMzDb(string path,  bool isDia) {

        // Connects on the default port if no connection exists yet, and throws when every attempt
        // fails.
        if (!_isConnectionInit && !InitConnexion(DEFAULT_SERVER_PORT)) {
            throw new Exception("Unable to connect to ServerSerializer");
        }

        ResetOutputBuffer();
        
        s_log.Info(" ** Call Create MzDB ...");
        // Opcode 0 carries the path, then an acquisition label chosen by isDia.
        _writer!.WriteInt32(0);
        // Writing Output File path
        _writer.WriteString(path);
        if (isDia) {
            _writer.WriteString("SWATH acquisition");
        } else {
            _writer.WriteString("DDA acquisition");
        }
        _writer.Flush();
        s_log.Debug(" ** ... Create MzDB DONE");

        Send();

        string response = GetResponse();

        s_log.Debug(" ** Create MzDB Response "+ response);
        
        // Only an exact "OK" reply enables the later write calls. Any other reply disables them,
        // even after an earlier success.
        if (response.Equals(SUCCESS_MSG)) {
            _isMzDbInit = true;
        } else {
            _isMzDbInit = false;
        }
        return _isMzDbInit;

    }


    public String WriteSpectrum(Spectrum? spectrum, DataEncoding? de)
    {
        // Returns a refusal without sending when CreateMzDb has not succeeded. Otherwise spectrum
        // and de must be non-null.
        if (!_isMzDbInit) {
            return "KO: CreateMzdbshould be called first ! MzDBMetaData can not be written "; 
        }
        ResetOutputBuffer();

        // Opcode 1 carries the spectrum, then its data encoding, in this order in one message.
        _writer!.WriteInt32(1);
        // Write Spectrum metadata
        spectrum!.Write(_writer);
        // Write DataEncoding / BinaryDataArray 
        de!.Write(_writer);
        _writer.Flush();
        
        Send();
        
        return GetResponse();
    }
    
    
    public String CallTest()
    {
        // Needs only a connection, not a successful CreateMzDb.
        if (!_isConnectionInit) {
            return "KO: No connection with server serializer ... Test can not be done "; 
        }
        ResetOutputBuffer();
        
        s_log.Info(" ** Call Test ...");
        // Opcode -1, followed by a fixed integer and a fixed string.
        _writer!.WriteInt32(-1);
        _writer.WriteInt32(1523148204);
        _writer.WriteString("TEST");
        _writer.Flush();
        s_log.Debug(" ** ... Call Test DONE");
        
        Send();
        
        string response = GetResponse();
        
        s_log.Debug(" ** Call Test Response "+response);
        
        return response;
    }


    public String WriteMeDbMetaData(MzDbMetaData? metaData)
    {
        if (!_isMzDbInit) {
            return "KO: CreateMzdbshould be called first ! MzDBMetaData can not be written "; 
        }
        ResetOutputBuffer();
        
        s_log.Info(" ** Write MzDbMetaData ...");
        // Opcode 2 carries the metadata object's own serialized form.
        _writer!.WriteInt32(2);
        // Write params 
        metaData!.Write(_writer);
        _writer.Flush();
        s_log.Debug(" ** ... Write MzDbMetaData DONE");
        
        Send();
        
        string response = GetResponse();
        
        s_log.Debug(" ** Write MzDbMetaData Response "+response);
        
        return response;
    }
    
    private void Send() {
        // GetBuffer returns the whole backing array, which can be longer than the data, so only
        // Length bytes are sent.
        byte[] outBuffer = _outMemStream!.GetBuffer();
        _clientSocket!.Send(outBuffer, 0, (int)_outMemStream.Length, SocketFlags.None);
    }

    private string GetResponse() {
        byte[] responseBuffer = new byte[1024];
        // Makes one blocking Receive into a 1024-byte buffer. The stream length is trimmed to the
        // bytes received, so the reader stops there.
        int bytesRec = _clientSocket!.Receive(responseBuffer);
        _inMemoryStream = new MemoryStream(responseBuffer);
        _inMemoryStream.SetLength(bytesRec);
        _reader = new SerializationReader(_inMemoryStream);
        return _reader.ReadString();
    }

    /// <summary>
    /// When a database is open, opcodes 3 and 4 are sent as the end signal and the server reply is
    /// returned; streams are disposed only on the path where no database is open. The socket is
    /// closed on both paths.
    /// </summary>
    public String CloseSerializer() 
    {
        s_log.Info(" **** CLOSE serializer ");
        // Write END signal 
        if (_writer != null && _isMzDbInit) {
            ResetOutputBuffer();
            _writer.WriteInt32(3);
            _writer.WriteInt32(4);
            _writer.Flush();
            Send();
            var response = GetResponse();
            _clientSocket!.Close();
            return response;
        }

        // Reached when no database is open, which includes a failed CreateMzDb. _writer is set
        // only after a successful connect.
        if (_writer != null) {
            _outMemStream!.Dispose();
            _inMemoryStream?.Dispose();
        }
        _clientSocket?.Close();
        
        return SUCCESS_MSG;
    }

    
    

}
