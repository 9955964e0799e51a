/*
 * JaltaVan.Shared: the opener from OpenFactory runs the system file browser as a real process
 * (the explorer.exe stand-in from stubs/ on PATH), and IOHelper checks files.
 */
using System;
using System.IO;
using JaltaVan.Shared;
using Xunit;

public class SharedTests : EngineTest {

	[Fact]
	public void TheOpenerShowsAFileWithSpacesInItsPath() {
		string path = Environment.GetEnvironmentVariable("PATH");
		string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
		Console.SetOut(output);
		try {
			OpenFactory.CreateOpen().OpenFolderToDisplayFile("/tmp/My Files/a.txt");
		} finally {
			Console.SetOut(console);
			Environment.SetEnvironmentVariable("PATH", path);
		}
		Assert.Equal("explorer.exe shows: /tmp/My Files/a.txt\n", output.ToString());
	}

	[Fact]
	public void IOHelperTellsWhetherAFileExists() {
		string file = Path.GetTempFileName();
		IIOHelper io = new IOHelper();
		Assert.True(io.FileExists(file));
		File.Delete(file);
		Assert.False(io.FileExists(file));
	}
}
