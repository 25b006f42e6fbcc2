/*
 * Runs a blocking, single-instance, message-mode named pipe server on the thread that calls Start.
 * Each round creates a new server stream, waits for a client, and reads text until the
 * END_OF_CONTENTS marker appears or the client disconnects. It hands the message, with the marker
 * removed, to ReceivedAction and writes back that reply (PassThru when no action is set). It then
 * disposes the stream and loops. Dispose from another thread tears the stream down, which ends the
 * loop and lets Start return.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;
using System;

namespace WpfCommonLib
{
  public class NamedPipeServer : IDisposable
  {
    private NamedPipeServerStream _ServerStream;
    /// <summary>
    /// Guards Start against a second concurrent run; it is cleared when the loop ends.
    /// </summary>
    private bool IsActive = false;

    public string PipeName { get; private set; }
    public PipeDirection Direction { get; private set; }
    public int MaxInstances { get; private set; }
    public PipeTransmissionMode TransmissionMode { get; private set; }
    public Encoding Encoding { get; private set; }
    public Func<string, string> ReceivedAction { get; private set; }
    
    public NamedPipeServer(string pipeName, Encoding encoding,
      Func<string, string> receivedAction = null)
    {
      this.PipeName = pipeName;
      this.Direction = PipeDirection.InOut;
      this.MaxInstances = 1;
      this.TransmissionMode = PipeTransmissionMode.Message;
      this.Encoding = encoding;
      this.ReceivedAction = receivedAction;
    }

    /// <summary>
    /// Returns false at once if already running; otherwise it blocks until a stop and then returns
    /// true.
    /// </summary>
    public bool Start()
    {
      if (this.IsActive) return false;
      this.IsActive = true;
      while (true)
      {
        _ServerStream = new NamedPipeServerStream(
          this.PipeName, this.Direction, this.MaxInstances,
          this.TransmissionMode, PipeOptions.Asynchronous);
        try
        {
          var ar = _ServerStream.BeginWaitForConnection((_) =>
          {
            // none
          }, null);
          // Dispose sets _ServerStream to null, so the check below ends the loop after the wait
          // wakes.
          var idx = ar.AsyncWaitHandle.WaitOne();

          if (_ServerStream == null)
            break;
          _ServerStream.EndWaitForConnection(ar);
        }
        catch (IOException)
        { // 強制切断
          break;
        }
        catch (ObjectDisposedException)
        { // 強制切断
          break;
        }
        catch (System.Threading.AbandonedMutexException)
        { // 強制切断
          break;
        }
        catch (NullReferenceException)
        { // 強制切断
          break;
        }
        catch (InvalidOperationException)
        {
          continue;
        }
        // A wake without a connected client starts a new round with a new stream.
        if (!_ServerStream.IsConnected)
        {
          _ServerStream.Dispose();
          continue;
        }

        try
        {
          var msg = new StringBuilder(1024);
          using (var sr = new StreamReader(_ServerStream, this.Encoding))
          using (var sw = new StreamWriter(_ServerStream, this.Encoding))
          {
            while (_ServerStream.IsConnected)
            {
              char[] buf = new char[1024];
              int size = sr.Read(buf, 0, buf.Length);
              if (size == 0) break; // パイプ切断
              // Only the first size characters are kept from the buffer.
              string str = new string(buf);
              str = str.Substring(0, size);
              msg.Append(str);
              // The marker can arrive split across reads, so it is checked against the accumulated
              // message rather than the last chunk.
              if (msg.ToString().EndsWith(ServiceNotification.Message.END_OF_CONTENTS))
                break;
            }

            var replyMessage = ServiceNotification.Result.PassThru;
            if (this.ReceivedAction != null)
              replyMessage = this.ReceivedAction(msg.ToString().Replace(ServiceNotification.Message.END_OF_CONTENTS, ""));

            if (_ServerStream.IsConnected)
            {
              sw.Write(replyMessage);
              sw.Flush();
            }

            continue;
          }
        }
        catch (ArgumentNullException)
        {
          continue;
        }
        catch (ArgumentOutOfRangeException)
        {
          continue;
        }
        catch (ArgumentException)
        {
          continue;
        }
        catch (IOException)
        {
          continue;
        }
        catch (ObjectDisposedException)
        { // 強制切断
          break;
        }
        catch (NullReferenceException)
        { // 強制切断
          break;
        }
        finally
        {
          // Every round ends by disposing its stream, so each connection gets a new stream.
          var stream = _ServerStream;
          if (stream != null)
          {
            stream.Dispose();
          }
        }
      }
      this.IsActive = false;
      return true;
    }
    
    public void Dispose()
    {
      if (_ServerStream == null)
        return;
      if (_ServerStream.IsConnected)
        _ServerStream.Disconnect();
      _ServerStream.Dispose();
      _ServerStream = null;
    }
  }
}
