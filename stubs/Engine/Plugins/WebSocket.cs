// Stand-in for the "Simple Web Sockets for Unity WebGL" plug-in's global WebSocket class (as used by
// SocketMng): a thin wrapper that hands the connection to WebSocketSharp (NuGet WebSocketSharp-netstandard).
// Received text/binary messages are queued and read with RecvString/Recv; `error` is set on a failure or
// when the server closes the connection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Text;

public class WebSocket
{
    readonly Uri url;
    WebSocketSharp.WebSocket socket;
    readonly ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();
    volatile bool isConnected, closing;
    volatile string errorValue;

    public WebSocket(Uri url)
    {
        this.url = url;
        string scheme = url.Scheme;
        if (scheme != "ws" && scheme != "wss") throw new ArgumentException("Unsupported protocol: " + scheme);
    }

    public string error => errorValue;
    public bool IsConnected => isConnected;

    /// <summary>Starts connecting; the coroutine ends when the socket is open or an error was set.</summary>
    public IEnumerator Connect()
    {
        socket = new WebSocketSharp.WebSocket(url.ToString());
        socket.Log.Output = (data, file) => { };
        socket.OnOpen += (s, e) => isConnected = true;
        socket.OnMessage += (s, e) => messages.Enqueue(e.RawData ?? Encoding.UTF8.GetBytes(e.Data ?? ""));
        socket.OnError += (s, e) => errorValue = e.Message ?? "Error";
        socket.OnClose += (s, e) =>
        {
            bool wasOpen = isConnected;
            isConnected = false;
            if (!closing && errorValue == null) errorValue = string.IsNullOrEmpty(e.Reason) ? (wasOpen ? "Connection closed" : "Cannot connect to server") : e.Reason;
        };
        // WebSocketSharp's ConnectAsync/CloseAsync use delegate BeginInvoke, which .NET does not support: use a task.
        var ws = socket;
        System.Threading.Tasks.Task.Run(() => { try { ws.Connect(); } catch (Exception e) { errorValue = errorValue ?? e.Message; } });
        while (!isConnected && errorValue == null) yield return null;
    }

    public void Send(byte[] buffer)
    {
        if (socket == null || !isConnected) { errorValue = errorValue ?? "Not connected"; return; }
        socket.Send(buffer);
    }

    public void SendString(string str)
    {
        if (socket == null || !isConnected) { errorValue = errorValue ?? "Not connected"; return; }
        socket.Send(str);
    }

    public byte[] Recv() => messages.TryDequeue(out var m) ? m : null;

    public string RecvString()
    {
        var m = Recv();
        return m == null ? null : Encoding.UTF8.GetString(m);
    }

    public void Close()
    {
        closing = true;
        isConnected = false;
        if (socket != null && (socket.ReadyState == WebSocketSharp.WebSocketState.Open || socket.ReadyState == WebSocketSharp.WebSocketState.Connecting))
        {
            var ws = socket;
            System.Threading.Tasks.Task.Run(() => { try { ws.Close(); } catch (Exception) { } });
        }
    }
}
