using System.Net.Security;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System;
using System.Threading;
using System.Diagnostics;

namespace Shared
{
  /// <summary>
  /// TLS client over TcpClient. Received data is raised through OnSocketData from a background
  /// thread.
  /// </summary>
  public class SecureSocket
  {
    TcpClient client = null;
    SslStream sslStream = null;

    static Hashtable certificateErrors = new Hashtable();

    /// <summary>
    /// Only a certificate with no policy errors is accepted. Any error makes AuthenticateAsClient
    /// throw AuthenticationException.
    /// </summary>
    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      if (sslPolicyErrors == SslPolicyErrors.None)
        return true;

      // Do not allow this client to communicate with unauthenticated servers.
      Console.WriteLine("Certificate error: {0}", sslPolicyErrors);
      return false;
    }

    public event SocketDataHandler OnSocketData;
    public event SocketClosedHandker OnSocketClosed;

    public delegate void SocketDataHandler(byte [] data);
    public delegate void SocketClosedHandker();

    /// <summary>
    /// Values mirror the numbers of the framework's SecurityProtocolType and SslProtocols, so they
    /// can be cast between them.
    /// </summary>
    [Flags]    
    public enum SSSecurityProtocolType
    {
      Ssl3 = 48,
      Tls = 192,
      Tls11 = 768,
      Tls12 = 3072
    }       
    [Flags]    
    public enum SSSslProtocols
    {
      None = 0,
      Ssl2 = 12,
      Ssl3 = 48,
      Tls = 192,
      Default = 240,
      Tls11 = 768,
      Tls12 = 3072
    }

    public void Connect(String address, int port, String serverName)
    {
      // Create a TCP/IP (IPv4) socket and connect to the server.
      client = new TcpClient(address, port);
      Console.WriteLine("Client connected on address: " + address + ", port: " + port);
      // Create an SSL stream that will close the client's stream.

      // Enable TLS 1.0, 1.1 and 1.2.
      System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

      sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

      try            
      {
        // The server name must match the name on the server certificate. 
        // TLS 1.2 only, with serverName (or address when none is given) as the expected certificate
        // name and no revocation check. On failure both objects are closed and nulled before
        // rethrowing, so a later Close does nothing.
        sslStream.AuthenticateAsClient(String.IsNullOrEmpty(serverName) ? address : serverName, null, SslProtocols.Tls12, false);

        Thread t = new Thread(ReadThreadFunc);
        t.IsBackground = true;
        t.Start();
      }
      catch (AuthenticationException e)
      {
        Console.WriteLine("Exception: {0}", e.Message);
        if (e.InnerException != null)
        {
          Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
        }
        Console.WriteLine("Authentication failed - closing the connection.");
        client.Close();
        client = null;
        sslStream.Close();
        sslStream = null;
        throw;
      }
    }

    public void Close()
    {
      // The read thread may close at the same time; only the caller that takes the client closes.
      TcpClient closing = Interlocked.Exchange(ref client, null);
      if (closing != null)
      {
        // Close the client connection.
        sslStream.Close();                
        closing.Close();
        sslStream = null;
        Console.WriteLine("Client closed.");

        if (OnSocketClosed != null)
          OnSocketClosed();
      }
    }

    /// <summary>
    /// Loops while client and stream are set. A 60 s read timeout is caught and the loop reads
    /// again, so idle connections stay up. A closed connection, ObjectDisposedException or any
    /// other I/O error ends the thread through Close, which raises OnSocketClosed.
    /// </summary>
    private void ReadThreadFunc()
    {
      Thread.CurrentThread.Name = "SecureSocket: ReadThreadFunc";

      byte[] buffer2048 = new byte[2048];
      sslStream.ReadTimeout = 60000;

      while (client != null && sslStream != null)
      {
        try
        {
          int nBytes = sslStream.Read(buffer2048, 0, buffer2048.Length);

          if (nBytes > 0)
          {
            Debug.WriteLine("SSLR: " + Utils.HexToString(buffer2048, 0, nBytes));
            OnSocketData(buffer2048.SubArray(0, nBytes));
          }
          else
          {
            // The server closed the connection.
            Close();
            return;
          }
        }
        catch (System.ObjectDisposedException)
        {
          Close();
          return;
        }
        catch (Exception e)
        {
          // A read timeout (TimedOut, or WouldBlock under Mono) keeps the connection; a reset or
          // any other I/O failure closes it.
          Exception cause = e.GetBaseException();
          SocketException se = cause as SocketException;
          if (se != null ? se.SocketErrorCode != SocketError.TimedOut && se.SocketErrorCode != SocketError.WouldBlock : cause is System.IO.IOException)
          {
            Close();
            return;
          }
        }
      }
    }

    public void Write(byte[] buffer, int offset, int length)
    {
      Debug.WriteLine("SSLW: " + Utils.HexToString(buffer, offset, length));
      sslStream.Write(buffer, offset, length);
    }
  }
}
