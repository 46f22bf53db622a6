/*
 * Runs file copy and configuration-from-file calls against files in a temporary folder. It checks
 * the destination's contents after each copy mode, and the text and size a configuration call
 * hands back. Each test instance creates its folder in the field initializer, and Dispose deletes
 * it with everything inside.
 */
using System;
using System.IO;
using Intermec.DeviceManagement.SmartSystem;
using Xunit;

public class FileTests : IDisposable
{
	readonly string folder = Directory.CreateTempSubdirectory().FullName;

	public void Dispose() => Directory.Delete(folder, true);

	/// <summary>
	/// Writes text to a file in the test folder and returns its full path.
	/// </summary>
	string Write(string name, string text)
	{
		string path = Path.Combine(folder, name);
		File.WriteAllText(path, text);
		return path;
	}

	[Fact]
	public void FileCopyFollowsTheMode()
	{
		string source = Write("source.txt", "scan"), destination = Path.Combine(folder, "copy.txt");
		var api = new SS_ApiEx("FileCopier");
		api.Connect(1000);
		try
		{
			Assert.Equal(SS_Errors.E_SUCCESS, api.FileCopy(source, destination, "", SS_FTM_Mode.MODE_OVERWRITE, 60));
			Assert.Equal("scan", File.ReadAllText(destination));
			// Append adds a second copy, giving scanscan.
			Assert.Equal(SS_Errors.E_SUCCESS,
				api.FileCopy(source, destination, "", SS_FTM_Mode.MODE_APPEND, 2, 60, 1, "Receiver"));
			Assert.Equal("scanscan", File.ReadAllText(destination));
			// With the destination already present, no-overwrite fails and leaves its contents
			// unchanged.
			Assert.Equal(SS_Errors.E_SSAPI_OPERATION_FAILED,
				api.FileCopy(source, destination, "", SS_FTM_Mode.MODE_NO_OVERWRITE, 2, 60));
			Assert.Equal("scanscan", File.ReadAllText(destination));
			Assert.Equal(SS_Errors.E_SSAPI_OPEN_FILE_FAILED, api.FileCopy(Path.Combine(folder, "missing.txt"),
				destination, "", SS_FTM_Mode.MODE_OVERWRITE, 60));
		}
		finally
		{
			api.Disconnect();
		}
	}

	[Fact]
	public void ConfigFromFileReturnsTheAppliedText()
	{
		string text = "<Subsystem Name=\"Scanner\"><Field Name=\"Beep\">1</Field></Subsystem>";
		string input = Write("in.xml", text), output = Path.Combine(folder, "out.xml");
		var api = new SS_ApiEx("Configurator");
		api.Connect(1000);
		try
		{
			string returned = "";
			int size = 0;
			// The applied text comes back through returned and its length through size, and the
			// same text is written to output.
			Assert.Equal(SS_Errors.E_SUCCESS, api.DoConfigFromFile(input, output, ref returned, ref size, 1000));
			Assert.Equal(text, File.ReadAllText(output));
			Assert.Equal(text, returned);
			Assert.Equal(text.Length, size);
			Assert.Equal(SS_Errors.E_ICCE_OPEN_INPUT_FAILED, api.DoConfigFromFile(Path.Combine(folder, "missing.xml"),
				output, ref returned, ref size, 1000));
		}
		finally
		{
			api.Disconnect();
		}
	}
}
