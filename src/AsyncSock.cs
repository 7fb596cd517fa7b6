/*
 * Runs an asynchronous IPv4 TCP client over the socket Begin/End calls and reports every outcome
 * through an AsyncSockEvent. connect validates the address, makes a keep-alive socket and starts
 * BeginConnect. cb_async_connect then reports success and starts a read loop in which each
 * completed receive is handed to on_read and a new receive is issued. A zero-byte receive runs
 * close, which ends in on_closed. The connecting and disconnecting flags are shared between the
 * caller's thread and the callbacks, and defining LOG_DEBUG keeps this file's Log.Debug calls.
 */
#define LOG_DEBUG

using System;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using UnityEngine;

namespace TitanUtil
{
public class AsyncSock {

	/// <summary>
	/// Length of each receive buffer; it is read when async_read allocates, so a change applies
	/// from the next receive.
	/// </summary>
	public static int ReadBufferSize = 4096;

	Socket sock;
	/// <summary>
	/// Replaced before every receive, so an array already given to on_read is never overwritten by
	/// a later receive.
	/// </summary>
	byte[] rbuf;

	AsyncSockEvent event_cb;

	bool connecting;
	bool disconnecting;

	string remote_addr = string.Empty;
	string local_addr = string.Empty;

	/// <summary>
	/// Only the flag setters take this lock; the getters read without it.
	/// </summary>
	readonly object state_lock = new System.Object ();

	public AsyncSock(AsyncSockEvent callback) {
		this.event_cb = callback;
	}

#region private properties

	bool is_connecting {
		get {
			return this.connecting;
		}
		set {
			lock (this.state_lock) this.connecting = value;
		}
	}

	bool is_disconnecting {
		get {
			return this.disconnecting;
		}
		set {
			lock (this.state_lock) this.disconnecting = value;
		}
	}

#endregion

#region public properties

	public bool is_connected {
		get {
			var s = this.sock;
			// sock is null until the first connect, which counts as not connected.
			return s == null ? false : s.Connected;
		}
	}

	public string addr {
		get {
			return this.remote_addr;
		}
	}

#endregion

#region public methods

	/// <summary>
	/// Returns null after calling on_connect_error with errno 0 when the input is rejected; only
	/// IPv4 literals pass, so "localhost" fails TryParse and "::1" fails the family check.
	/// </summary>
	public IAsyncResult connect(string host, int port) {
		string invalid_reason = null;
		IPAddress ip = null;

		if (this.is_connecting || this.is_connected)
			invalid_reason =
				string.Format("already connecting/connected to {0}", this.remote_addr);
		else if (!IPAddress.TryParse(host, out ip) ||
		         ip.AddressFamily != AddressFamily.InterNetwork)
			invalid_reason =
				string.Format("invalid host '{0}:{1}'", host, port);
		else if (port < 0 || port > 65535)
			invalid_reason =
				string.Format("invalid port '{0}:{1}'", host, port);

		if (invalid_reason != null) {
			this.event_cb.on_connect_error(0, invalid_reason);
			return null;
		}

		var endpoint = new IPEndPoint(ip, port);
		this.remote_addr = endpoint.ToString();

		this.sock = socket_new();
		// Set before BeginConnect so that cb_async_connect finds it already true.
		this.is_connecting = true;
		Log.Debug("connecting to {0} ...", this.remote_addr);
		return async_connect(endpoint);
		
	}

	/// <summary>
	/// Closing the socket ends the pending connect; the callback then sees the cleared flag, or
	/// EndConnect throws ObjectDisposedException, which is ignored.
	/// </summary>
	public bool cancel_connect() {
		if (this.is_connecting) {
			this.is_connecting = false;
			this.sock.Close();
			Log.Debug("cancel connect to {0}", this.remote_addr);
			return true;
		} else {
			Log.Warn("already connected to {0}, cannot cancel now", this.remote_addr);
			return false;
		}
	}

	public void disconnect() {
		if (this.is_connected) {
			this.is_disconnecting = true;
			// Only the sending side is shut; the socket stays open until the peer closes and the
			// zero-byte read calls close().
			this.sock.Shutdown(SocketShutdown.Send);
			Log.Debug("disconnecting from {0} ...", this.remote_addr);
		} else {
			Log.Warn("not connected yet, cannot disconnect now");
		}
	}

	public void write(byte[] data, int offset, int size) {
		// Each call starts its own BeginSend with no queue, and success is never reported, only
		// on_write_error.
		if (this.is_connected && !this.is_disconnecting)
			async_write (data, offset, size);
		else
			Log.Warn("cannot write data now");
	}

#endregion

#region callbacks

	/// <summary>
	/// May run on a thread other than the caller's, so event_cb methods must not assume the
	/// caller's thread.
	/// </summary>
	static void cb_async_connect(IAsyncResult res) {
		AsyncSock inst = res.AsyncState as AsyncSock;
		try {
			if (!inst.is_connecting) {
				Log.Debug("connect already canceled");
				return;
			}
			inst.is_connecting = false;
			inst.sock.EndConnect(res);
			inst.local_addr = inst.sock.LocalEndPoint.ToString();
			Log.Debug("connected to {0} successfully (local {1})",
			          inst.remote_addr, inst.local_addr);
			inst.event_cb.on_connected();
			// Reading starts only after on_connected, so handlers are ready before any on_read.
			inst.async_read();
		} catch (ObjectDisposedException) {
		} catch (SocketException err) {
			// Closed so that is_connected is false and a new connect is accepted.
			inst.sock.Close();
			inst.event_cb.on_connect_error(err.ErrorCode, err.Message);
		} catch (Exception ex) {
			Log.Exception (ex, "async connect error");
		}
	}

	static void cb_async_read(IAsyncResult res) {
		AsyncSock inst = res.AsyncState as AsyncSock;
		try {
			int size = inst.sock.EndReceive(res);
			// Zero bytes means the peer has finished sending, which is the orderly end of the
			// connection.
			if (size == 0) {
				inst.close();
				return;
			}
			if (size > 0) {
				inst.event_cb.on_read(inst.rbuf, size);
				inst.async_read();
			}
		} catch (ObjectDisposedException) {
		} catch (SocketException err) {
			// After a read error no further receive is issued and the socket is not closed here.
			inst.event_cb.on_read_error (err.ErrorCode, err.Message);
		} catch (Exception ex) {
			Log.Exception (ex, "async read error");
		}
	}

	static void cb_async_write(IAsyncResult res) {
		AsyncSock inst = res.AsyncState as AsyncSock;
		try {
			inst.sock.EndSend(res);
		} catch (ObjectDisposedException) {
		} catch (SocketException err) {
			inst.event_cb.on_write_error (err.ErrorCode, err.Message);
		} catch (Exception ex) {
			Log.Exception (ex, "async write error");
		}
	}

#endregion

#region private methods

	static Socket socket_new() {
		var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
		                   ProtocolType.Tcp);
		s.SetSocketOption (SocketOptionLevel.Socket,
		                   SocketOptionName.KeepAlive, true);
		return s;
	}

	void close() {
		Log.Debug("disconnected from {0} (local {1})",
		          this.remote_addr, this.local_addr);
		this.sock.Close();
		// Reset so that writes are accepted again after the next connect.
		this.is_disconnecting = false;
		this.event_cb.on_closed();
	}

#endregion

#region async methods

	IAsyncResult async_connect(IPEndPoint endpoint) {
		return
			this.sock.BeginConnect(endpoint,
			                       new AsyncCallback(cb_async_connect),
			                       this);
	}

	IAsyncResult async_read() {
		rbuf = new byte[ReadBufferSize];
		return
			this.sock.BeginReceive(rbuf, 0, rbuf.Length, SocketFlags.None,
			                       new AsyncCallback(cb_async_read),
			                       this);
	}

	IAsyncResult async_write(byte[] wbuf, int offset, int size) {
		return
			this.sock.BeginSend(wbuf, offset, size, SocketFlags.None,
			                    new AsyncCallback(cb_async_write),
			                    this);
	}

#endregion

} // class AsyncSock

} // TitanUtil
