/*
 * Runs an encrypted round trip over loopback and then the BoxedTypeTest self-check. Main starts a
 * TcpListener on a free port, runs a one-client echo loop on a background thread, connects
 * AsyncSock to it and blocks on done. on_connected encrypts a copy of the text with a fresh RC4
 * and writes it. on_read gathers echoed bytes in the FIFO until the whole text has come back, then
 * decrypts, logs and disconnects. on_closed sets done, and each error callback also sets failed,
 * so Main returns 1 and skips BoxedTypeTest.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TitanUtil;

namespace TitanUtilExample
{

// Sends TEXT encrypted with RC4(KEY) to an echo peer through AsyncSock,
// gathers the echo in a FIFOBuffer, decrypts and logs it, then runs
// BoxedTypeTest.
public class Program : AsyncSockEvent {

	readonly AsyncSock sock;
	readonly FIFOBuffer fifo = new FIFOBuffer();
	readonly byte[] key;
	readonly byte[] text;
	/// <summary>
	/// Set by on_closed and by fail; Main's WaitOne returns only after one of them runs.
	/// </summary>
	readonly ManualResetEvent done = new ManualResetEvent(false);
	bool failed = false;

	Program(string text, string key) {
		this.text = Encoding.UTF8.GetBytes(text);
		this.key = Encoding.UTF8.GetBytes(key);
		this.sock = new AsyncSock(this);
	}

	public static int Main(string[] args) {
		if (args.Length < 2 || args[0].Length == 0 || args[1].Length == 0) {
			Console.Error.WriteLine("usage: dotnet run --project example -- TEXT KEY");
			return 1;
		}

		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// As a background thread, the echo loop does not keep the process alive after Main
		// returns.
		new Thread(() => echo(listener)) { IsBackground = true }.Start();

		var program = new Program(args[0], args[1]);
		program.sock.connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
		program.done.WaitOne();
		listener.Stop();
		if (program.failed)
			return 1;

		BoxedTypeTest.Run();
		return 0;
	}

	// the peer: sends back what it reads, closes once its client has closed
	static void echo(TcpListener listener) {
		// Serves exactly one client, echoing until Read returns 0 when the client closes;
		// disposing the client then closes this side.
		using (var client = listener.AcceptTcpClient()) {
			var stream = client.GetStream();
			var buf = new byte[4096];
			int size;
			while ((size = stream.Read(buf, 0, buf.Length)) > 0)
				stream.Write(buf, 0, size);
		}
	}

	void fail(string what, int errno, string errmsg) {
		Log.Error("{0} error {1}: {2}", what, errno, errmsg);
		this.failed = true;
		this.done.Set();
	}

#region AsyncSockEvent

	public void on_connected() {
		// The copy is encrypted so that text keeps its plaintext bytes.
		var buf = (byte[])this.text.Clone();
		// Each direction uses a new RC4 built from the same key, so decryption starts the
		// keystream from its beginning again; one shared instance would carry on past the bytes
		// already used.
		new RC4(this.key).crypt(buf, 0, buf.Length);
		this.sock.write(buf, 0, buf.Length);
	}

	public void on_read(byte[] data, int size) {
		this.fifo.write(data, 0, size);
		// TCP may deliver the echo in pieces, so chunks pile up in the FIFO first. For a 10-byte
		// text arriving as 6 and then 4 bytes, the first call returns with length 6 and the second
		// reaches 10 and goes on.
		if (this.fifo.length < this.text.Length)
			return;

		var buf = new byte[this.text.Length];
		this.fifo.read(buf, 0, buf.Length);
		new RC4(this.key).crypt(buf, 0, buf.Length);
		Log.Info("echoed: {0}", Encoding.UTF8.GetString(buf));
		// The close that follows reaches on_closed, which releases Main.
		this.sock.disconnect();
	}

	public void on_closed() {
		this.done.Set();
	}

	public void on_connect_error(int errno, string errmsg) {
		fail("connect", errno, errmsg);
	}

	public void on_read_error(int errno, string errmsg) {
		fail("read", errno, errmsg);
	}

	public void on_write_error(int errno, string errmsg) {
		fail("write", errno, errmsg);
	}

#endregion

} // class Program

} // namespace TitanUtilExample
