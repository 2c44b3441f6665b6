using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LoggingLibrary;
using PBKDF2;
using Pritatro.DraleBex.Conversions;
using testapplication;
using testcommandsharp;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The 003 core libraries: test-command framing, logging, correlation files, PBKDF2. In the PnP
	/// collection because these tests and the PnP tests set EllaNo.Moto's static loader.
	/// </summary>
	[Collection("PnP")]
	public class Core003Tests
	{
		public Core003Tests()
		{
			NexTest.Host.Link();
		}

		[Fact]
		public void CommandFrameSurvivesTheByteRoundTripAndOnlyItsOwnReplyIsAccepted()
		{
			FrameProbe command = new FrameProbe();
			string frame = command.Frame("0C2E", "00AB");
			string tag = command.Tag.ToString("X2");
			Assert.Equal("00" + tag + "0C2E0000000000000002" + "00AB", frame);

			// The network transport sends the frame as bytes and turns what it reads back into hex.
			byte[] sent = Conversion.HexStringToAsciiString(frame).Select(c => (byte)c).ToArray();
			Assert.Equal(frame, Conversion.AsciiBytesToHexString(sent, sent.Length));

			byte[] reply = Conversion.HexStringToByteArray("82" + tag + "0C2E00FF0000000000021234");
			Assert.Null(command.Answer(Conversion.AsciiBytesToHexString(reply, reply.Length)));
			Assert.Equal("1234", command.GetTestCommandDataStringHex());

			string foreignTag = ((command.Tag + 1) & 0xFF).ToString("X2");
			Assert.Equal(TestCommandResponseCode.ResponseSequenceTagMismatch, command.Answer("82" + foreignTag + "0C2E00FF0000000000021234").ResponseCode);
		}

		[Fact]
		public void LoggingProxyMessagesReachTheHostLogWithCategoryAndLevel()
		{
			LoggingProxy logger = LoggingProxy.CreateLoggingProxy();
			logger.LogMessage("PS1", "Setup", "voltage out of range", TraceEventType.Error);
			logger.LogFooter("PS1", "Charge", "PASS");

			string[] log = Moto.Logger.OutputMemoryLog().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			Assert.Contains(log, l => l.EndsWith(" ERROR [Cfc.PS1.Setup] voltage out of range"));
			Assert.Contains(log, l => l.Contains(" INFO  [Cfc.PS1.Footer] Test = Charge  |  Overall Result = PASS"));
		}

		[Fact]
		public void EncryptedCorrelationFileOpensWithItsValues()
		{
			string dir = Path.Combine(Path.GetTempPath(), "correl-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string folder = Path.Combine(dir, "station");
				CorrelationData saved = new CorrelationData { UnitID = "TRK01" };
				saved.AddInformation("Bench7", "EarpieceLevel", 1.25, "dB", new List<double> { 1000, 2000 }, new List<double> { 0.5, -0.25 });
				Assert.NotNull(saved.SaveCorrelationFile(folder, "TRK01", true));
				string file = Directory.GetFiles(dir).Single();
				Assert.DoesNotContain("EarpieceLevel", File.ReadAllText(file));

				string error;
				CorrelationData opened = CorrelationData.OpenCorrelationFile(folder, "TRK01", out error);
				Assert.Equal(string.Empty, error);
				TestType test;
				Assert.True(opened.TestExists("EarpieceLevel", out test));
				Assert.Equal(1.25, test.Value);
				double offset;
				opened.GetFrequencyOffsetValue(test, 2000, out offset);
				Assert.Equal(-0.25, offset);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void Pbkdf2HmacGivesTheKnownDerivedKeys()
		{
			// RFC 6070 case 2 (HMAC-SHA1, two iterations) and the SHA-256 form the lock-code step uses.
			Pbkdf2 pbkdf2 = new Pbkdf2();
			byte[] salt = System.Text.Encoding.ASCII.GetBytes("salt");
			Assert.Equal("EA6C014DC72D6F8CCD1ED92ACE1D41F0D8DE8957", pbkdf2.Pbkdf2HMAC("SHA1", "password", salt, 2));
			Assert.Equal("C5E478D59288C841AA530DB6845C4C8D962893A001CE4E11A4963873AA98134A", pbkdf2.Pbkdf2HMAC("SHA256", "password", salt, 4096));
		}

		/// <summary>
		/// A test command that exposes the framing steps Execute runs around the transport.
		/// </summary>
		class FrameProbe : testcommandclass
		{
			public int Tag { get { return CurrentSequenceTag; } }

			public string Frame(string opCode, string data)
			{
				Build(opCode, data);
				AddHeader();
				return SendString;
			}

			public TestCommandException Answer(string replyHex)
			{
				ParseResponse(replyHex, out Response);
				return ValidateResponse(Response, false);
			}
		}
	}
}
