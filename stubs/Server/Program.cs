// Stand-in for the game's server, not the server itself: it plays one scripted game with one
// client. It listens on localhost at the port in setting_server_port.txt, accepts one client and
// follows the script file named by its argument, line by line: "> TEXT" sends TEXT as one frame,
// "<" reads one frame from the client and prints it; other lines are notes. It ends with the
// script. A frame is four ASCII digits giving the payload's length in bytes, then the payload.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        int port = int.Parse(File.ReadAllText("setting_server_port.txt").Trim());
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Listening on localhost:" + port);
        using (TcpClient client = listener.AcceptTcpClient())
        using (NetworkStream stream = client.GetStream())
        {
            foreach (string line in File.ReadLines(args[0]))
            {
                if (line.StartsWith("> "))
                {
                    byte[] payload = Encoding.UTF8.GetBytes(line.Substring(2));
                    byte[] frame = Encoding.ASCII.GetBytes(payload.Length.ToString("D4"));
                    Array.Resize(ref frame, 4 + payload.Length);
                    payload.CopyTo(frame, 4);
                    stream.Write(frame, 0, frame.Length);
                    Console.WriteLine("sent     " + line.Substring(2));
                }
                else if (line == "<")
                {
                    int length = int.Parse(Encoding.ASCII.GetString(ReadExactly(stream, 4)));
                    Console.WriteLine("received " + Encoding.UTF8.GetString(ReadExactly(stream, length)));
                }
            }
        }
        listener.Stop();
    }

    static byte[] ReadExactly(NetworkStream stream, int count)
    {
        var buffer = new byte[count];
        for (int offset = 0; offset < count; )
        {
            int got = stream.Read(buffer, offset, count - offset);
            if (got <= 0) throw new EndOfStreamException("The client closed the connection.");
            offset += got;
        }
        return buffer;
    }
}
