// Stand-in for the Photon wire protocol, shared by the PUN client stand-in and the relay (linked
// source): one JSON object per line over TCP, {"op": ..., ...}.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.Json.Nodes;

sealed class Wire
{
    readonly TcpClient _tcp;
    readonly StreamReader _in;
    readonly StreamWriter _out;

    public Wire(TcpClient tcp)
    {
        _tcp = tcp;
        tcp.NoDelay = true;
        _in = new StreamReader(tcp.GetStream());
        _out = new StreamWriter(tcp.GetStream()) { NewLine = "\n" };
    }

    // Null when the other side closed the connection.
    public JsonObject Read()
    {
        string line = _in.ReadLine();
        return line == null ? null : JsonNode.Parse(line).AsObject();
    }

    public void Send(JsonObject m)
    {
        string line = m.ToJsonString();
        lock (_out)
        {
            try { _out.WriteLine(line); _out.Flush(); }
            catch (Exception) { Close(); }
        }
    }

    public void Close() => _tcp.Close();

    public static JsonObject Op(string op) => new JsonObject { ["op"] = op };
}
