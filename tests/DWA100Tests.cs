using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Renlarex.ML.Products.DWA;
using Xunit;
using S = Renlarex.ML.Products.DWA.DWA100.SystemStatus;

// The test plays the board on the master end of a pty; DWA100 opens the other end.
public class DWA100Tests : IDisposable
{
	[DllImport("libc")]
	static extern int openpty(out int master, out int slave, StringBuilder name, IntPtr termp, IntPtr winp);
	[DllImport("libc")]
	static extern int close(int fd);

	readonly DWA100 dwa = new DWA100();
	readonly FileStream board;
	readonly int slave;
	readonly string name;

	public DWA100Tests()
	{
		StringBuilder sb = new StringBuilder(256);
		Assert.Equal(0, openpty(out int master, out slave, sb, IntPtr.Zero, IntPtr.Zero));
		name = sb.ToString();
		board = new FileStream(new SafeFileHandle(master, true), FileAccess.ReadWrite, 0);
		dwa.PortNumber = name;
	}

	public void Dispose()
	{
		dwa.Close();
		board.Dispose();
		close(slave);
	}

	// A frame as the board sends it: the body and a check byte bringing the sum to 0 mod 256.
	static byte[] Frame(params byte[] body) => body.Append((byte)-body.Sum(b => b)).ToArray();
	static byte[] Frame(string body) => Frame(Encoding.Latin1.GetBytes(body));

	async Task Sent(string body)
	{
		byte[] got = new byte[5];
		await board.ReadExactlyAsync(got).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
		Assert.Equal(Frame(body), got);
	}

	void Reply(params byte[][] frames) => board.Write(frames.SelectMany(f => f).ToArray());

	static async Task Until(Func<bool> done)
	{
		for (int i = 0; i < 250 && !done(); i++)
			await Task.Delay(20);
	}

	async Task<S> ReplyStatus(S expected, params byte[][] frames)
	{
		Reply(frames);
		await Until(() => dwa.Status == expected);
		return dwa.Status;
	}

	[Fact]
	public async Task OneOutputOnOff()
	{
		dwa.On(0);
		dwa.Off(16);
		// Still closed: the name can change, so nothing was written.
		dwa.PortNumber = "/dev/null";
		Assert.Equal("/dev/null", dwa.PortNumber);
		dwa.PortNumber = name;
		dwa.On(3);
		await Sent("ON03");
		dwa.Off(12);
		await Sent("OF12");
	}

	[Fact]
	public async Task AllOnOff()
	{
		dwa.AllOn();
		await Sent("ON**");
		dwa.AllOff();
		await Sent("OF**");
	}

	[Fact]
	public async Task BuzzerOnOff()
	{
		dwa.BuzzOn();
		await Sent("ONAL");
		dwa.BuzzOff();
		await Sent("OFAL");
	}

	[Fact]
	public async Task Status()
	{
		dwa.GetStatus();
		await Sent("STA?");
		Assert.Equal(S.BUZ | S.C01, await ReplyStatus(S.BUZ | S.C01, Frame("ST\x80\x01")));
		Assert.True(dwa.GetStatus(S.C01 | S.C02));
		Assert.False(dwa.GetStatus(S.C02));
		// An OK reply before the frame is skipped.
		Assert.Equal(S.C02 | S.C03, await ReplyStatus(S.C02 | S.C03, Frame("OK"), Frame("MY\x00\x06")));
		// A bad check byte drops the frame; the version frame after it shows it was read.
		byte[] bad = Frame("ST\x00\x01");
		bad[4]++;
		Reply(bad, Frame("V2.1"));
		await Until(() => dwa.Version != null);
		Assert.Equal(S.C02 | S.C03, dwa.Status);
		// A partial frame left for over 200 ms is dropped before new data.
		Reply(Encoding.ASCII.GetBytes("ST\x00"));
		await Task.Delay(400);
		Assert.Equal(S.C15, await ReplyStatus(S.C15, Frame("ST\x40\x00")));
	}

	[Fact]
	public async Task Version()
	{
		dwa.GetVersion();
		await Sent("VER?");
		Reply(Frame("V1.3"));
		await Until(() => dwa.Version != null);
		Assert.Equal("V1.3", dwa.Version);
	}

	[Fact]
	public async Task PrintStatusLine()
	{
		dwa.GetStatus();
		await ReplyStatus(S.C03 | S.C12 | S.BUZ, Frame("ST\x88\x04"));
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			dwa.PrintStatus();
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Equal("--3--------C---B", output.ToString().Trim());
	}

	[Fact]
	public void PortNumberIgnoredWhileOpen()
	{
		dwa.Open();
		dwa.PortNumber = "/dev/null";
		Assert.Equal(name, dwa.PortNumber);
	}
}
