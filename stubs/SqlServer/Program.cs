// SqlServer: a stand-in for SQL Server, for Banco's tests and local runs only. It is NOT SQL Server:
// a small TDS 7.x server on 127.0.0.1:1433 that rewrites the T-SQL Banco sends (TSql.cs)
// and hands every statement to a local PostgreSQL 15 through Npgsql.
// It also answers the SQL Browser query on UDP 1434 for instance SQLEXPRESS, because Banco always
// connects to "srv\SQLEXPRESS" (or "srv,1433\SQLEXPRESS").
// PostgreSQL: 127.0.0.1:5432 unless the environment variables PGHOST / PGPORT say otherwise.
// Logins are PostgreSQL roles; the login's database is the PostgreSQL database.
using System.Net;
using System.Net.Sockets;
using System.Text;

const int Port = 1433;
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); // varchar parameters arrive in code page 1252
var listener = new TcpListener(IPAddress.Loopback, Port);
listener.Start();
new Thread(Browser) { IsBackground = true }.Start();
Console.WriteLine($"SQL Server stand-in: TDS on 127.0.0.1:{Port}, SQL Browser on UDP 1434 (SQLEXPRESS), PostgreSQL at {Session.PgHost}:{Session.PgPort}");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(new Session(client).Run) { IsBackground = true }.Start();
}

// SQL Server Resolution Protocol: CLNT_UCAST_INST (0x04) + instance name -> SVR_RESP (0x05) with the TCP port.
static void Browser()
{
    using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
    var reply = Encoding.ASCII.GetBytes($"ServerName;{Dns.GetHostName()};InstanceName;SQLEXPRESS;IsClustered;No;Version;15.0.2000.5;tcp;{Port};;");
    var packet = new byte[] { 5, (byte)reply.Length, (byte)(reply.Length >> 8) }.Concat(reply).ToArray();
    while (true)
    {
        try
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            var q = udp.Receive(ref from);
            if (q.Length > 1 && q[0] == 4 && Encoding.ASCII.GetString(q, 1, q.Length - 1).TrimEnd('\0').Equals("SQLEXPRESS", StringComparison.OrdinalIgnoreCase))
                udp.Send(packet, packet.Length, from);
        }
        catch (SocketException) { }
    }
}
