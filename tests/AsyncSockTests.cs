/*
 * Tests AsyncSock against loopback listeners. Events turns each callback into a string in a
 * blocking queue, so the test thread can wait for callbacks in order, with a timeout. The cases
 * cover a full exchange, arguments refused with errno 0, a refused port, a canceled pending
 * connect and a peer reset.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TitanUtil
{

public class AsyncSockTests {

	// records each callback as a line of text
	class Events : AsyncSockEvent {
		readonly BlockingCollection<string> got = new BlockingCollection<string>();

		public void on_connected() { this.got.Add("connected"); }
		public void on_closed() { this.got.Add("closed"); }
		public void on_read(byte[] data, int size) {
			this.got.Add("read " + Encoding.ASCII.GetString(data, 0, size));
		}
		public void on_connect_error(int errno, string errmsg) {
			// Only errno 0 is written out because the tests expect 0 for connects AsyncSock
			// refuses itself and any nonzero code for socket failures.
			this.got.Add(errno == 0 ? "connect_error 0" : "connect_error");
		}
		public void on_read_error(int errno, string errmsg) {
			this.got.Add(errno == 0 ? "read_error 0" : "read_error");
		}
		public void on_write_error(int errno, string errmsg) {
			this.got.Add("write_error");
		}

		// the next callback, or null when none arrives in time
		public string next(int timeout_ms = 5000) {
			string e;
			// On timeout TryTake returns false and leaves e null, so null means no callback
			// arrived.
			this.got.TryTake(out e, timeout_ms);
			return e;
		}
	} // class Events

	static TcpListener listen() {
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		return listener;
	}

	static int port_of(TcpListener listener) {
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	[Fact]
	public void connects_writes_reads_and_closes() {
		var listener = listen();
		var events = new Events();
		var sock = new AsyncSock(events);
		sock.connect("127.0.0.1", port_of(listener));
		using (var peer = listener.AcceptTcpClient()) {
			Assert.Equal("connected", events.next());
			var stream = peer.GetStream();

			// Only bytes 1 to 4 of "xpingx" may go out, and the peer's exact 4-byte read of "ping"
			// checks both offset and count.
			sock.write(Encoding.ASCII.GetBytes("xpingx"), 1, 4);
			var buf = new byte[16];
			Assert.Equal(4, stream.Read(buf, 0, 4));
			Assert.Equal("ping", Encoding.ASCII.GetString(buf, 0, 4));

			stream.Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
			Assert.Equal("read pong", events.next());

			sock.disconnect();
			// A read of 0 bytes shows that disconnect closed the connection from the sock's side.
			Assert.Equal(0, stream.Read(buf, 0, buf.Length));
		}
		Assert.Equal("closed", events.next());
		listener.Stop();
	}

	[Fact]
	public void refuses_a_bad_host_or_port_and_a_second_connect() {
		var events = new Events();
		var sock = new AsyncSock(events);
		// The test expects a host name, a port above 65535, an IPv6 address and a connect on an
		// already connected sock all to be refused with errno 0.
		sock.connect("localhost", 80);
		Assert.Equal("connect_error 0", events.next());
		sock.connect("127.0.0.1", 70000);
		Assert.Equal("connect_error 0", events.next());

		var listener = listen();
		sock.connect("::1", port_of(listener));
		Assert.Equal("connect_error 0", events.next());
		sock.connect("127.0.0.1", port_of(listener));
		Assert.Equal("connected", events.next());
		sock.connect("127.0.0.1", port_of(listener));
		Assert.Equal("connect_error 0", events.next());
		listener.Stop();
	}

	[Fact]
	public void a_port_with_no_listener_gives_a_connect_error_code() {
		var listener = listen();
		int port = port_of(listener);
		// Once the listener stops, its port refuses connections, which must come back with a
		// nonzero code.
		listener.Stop();

		var events = new Events();
		new AsyncSock(events).connect("127.0.0.1", port);
		Assert.Equal("connect_error", events.next());
	}

	[Fact]
	public void a_canceled_connect_reports_nothing() {
		// backlog 0, its queue filled: the next connect stays pending
		var full = new TcpListener(IPAddress.Loopback, 0);
		full.Start(0);
		// These three sockets are never closed, so they keep the queue full until full.Stop; the
		// sleep gives them time to land.
		for (int i = 0; i < 3; i++)
			new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
				.ConnectAsync(full.LocalEndpoint);
		System.Threading.Thread.Sleep(200);

		var events = new Events();
		var sock = new AsyncSock(events);
		sock.connect("127.0.0.1", port_of(full));
		// Silence for 500 ms shows the connect is still pending; after cancel_connect no callback,
		// not even an error, may come within a second.
		Assert.Null(events.next(500));
		Assert.True(sock.cancel_connect());
		Assert.Null(events.next(1000));

		var listener = listen();
		// After the cancel, the same sock must still be able to connect.
		sock.connect("127.0.0.1", port_of(listener));
		Assert.Equal("connected", events.next());
		listener.Stop();
		full.Stop();
	}

	[Fact]
	public void a_peer_reset_gives_a_read_error_code() {
		var listener = listen();
		var events = new Events();
		new AsyncSock(events).connect("127.0.0.1", port_of(listener));
		var peer = listener.AcceptSocket();
		Assert.Equal("connected", events.next());
		// Linger on with a zero timeout makes Close reset the connection rather than close it in
		// order, so the sock must report a read error with a nonzero code instead of on_closed.
		peer.LingerState = new LingerOption(true, 0);
		peer.Close();
		Assert.Equal("read_error", events.next());
		listener.Stop();
	}

} // class AsyncSockTests

} // namespace TitanUtil
