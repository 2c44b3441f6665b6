using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PnPDeviceManagement;
using Pritatro.AndroidInterface;
using testcommandsharp;
using Xunit;
using Kind = PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE;

namespace Tests
{
    /// <summary>
    /// 003's PnP device manager and test commands against the phone stand-in (stubs/Phone), which
    /// each test starts on a free 127.0.0.1 port with its own state file; the manager finds the
    /// phone's interfaces through the device settings file (PNP_DEVICES). 003 reaches the host
    /// (log, test app client) through the program's loader.
    /// </summary>
    public class PnPPhoneTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "pnpphone-" + Guid.NewGuid().ToString("N"));
        readonly string state;
        readonly PnPDeviceManager previousManager = testcommandclass.MyManager;
        readonly string path = Environment.GetEnvironmentVariable("PATH");
        Phone.TestCommandServer phone;

        public PnPPhoneTests()
        {
            NexTest.Host.Link();
            Directory.CreateDirectory(dir);
            state = Path.Combine(dir, "phone-state.txt");
            File.WriteAllLines(state, new[] { "serial=TST0001", "power=on", "utag:sku=XT0001", "prop:ro.product.model=Stand-in Phone" });
        }

        public void Dispose()
        {
            phone?.Stop();
            testcommandclass.MyManager = previousManager;
            Environment.SetEnvironmentVariable("PNP_DEVICES", null);
            Environment.SetEnvironmentVariable("PHONE_STATE", null);
            Environment.SetEnvironmentVariable("PATH", path);
            // The loader's log opened the common storage; the next test class picks its own (MOTO_STORAGE).
            Moto.File.StorageDirName = Moto.File.StorageDirName;
            Directory.Delete(dir, true);
        }

        int StartPhone()
        {
            phone = new Phone.TestCommandServer(state, 0);
            phone.Start();
            return phone.Port;
        }

        PnPDeviceManager StartManager(string devices)
        {
            string file = Path.Combine(dir, "pnpdevices.conf");
            File.WriteAllText(file, devices);
            Environment.SetEnvironmentVariable("PNP_DEVICES", file);
            testcommandclass.MyManager = new PnPDeviceManager();
            testcommandclass.InitializePNPManager(1, null);
            return testcommandclass.MyManager;
        }

        [Fact]
        public void PhoneArrivesAndConnectsOnPathPrefix1()
        {
            PnPDeviceManager manager = StartManager($"1 NETWORK 127.0.0.1:{StartPhone()}\n");
            Assert.True(manager.WaitForArrival(1, Kind.NETWORK, 1000));
            Assert.True(manager.Connect(1, Kind.NETWORK, null));
        }

        [Fact]
        public void TestCommandsAreAnsweredFromThePhoneState()
        {
            StartManager($"1 NETWORK 127.0.0.1:{StartPhone()}\n");
            PING ping = new PING { MaxRetries = 1 };
            ping.Build();
            Assert.Equal(0, ping.Execute(1, Kind.NETWORK, 2000, 2000));

            UTAG write = new UTAG { UTAGAction = UTAG.Action.WriteAccess, UTAGItemField = UTAG.ItemField.sku, DataField = "XT0042" };
            write.Build();
            write.Execute(1, Kind.NETWORK, 2000, 2000);
            UTAG read = new UTAG { UTAGAction = UTAG.Action.ReadAccess, UTAGItemField = UTAG.ItemField.sku };
            read.Build();
            read.Execute(1, Kind.NETWORK, 2000, 2000);
            Assert.Equal("XT0042", read.ResponseData);
        }

        [Fact]
        public void AdbShellGetpropReachesThePhone()
        {
            Environment.SetEnvironmentVariable("PHONE_STATE", state);
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            StartManager("1 ADB TST0001\n");
            ADB adb = new ADB { Command = "shell getprop ro.product.model" };
            adb.Execute(1, Kind.ADB, 10000, 10000);
            Assert.Equal("Stand-in Phone", adb.CommandResponse.Trim());
        }

        [Fact]
        public void TestAppAnswersTellWhileItsActivityRuns()
        {
            File.AppendAllLines(state, new[] { "imei=358240051111110", "app:Factory:GET_DEVICE_ID=RESULT=PASS;DEVICE_ID=${imei}" });
            Phone.TestAppServer app = new Phone.TestAppServer(state, 0);
            app.Start();
            try
            {
                AndroidAPI.ConnectToDevice("127.0.0.1:" + app.Port);
                new START("Factory").Execute();
                TELL tell = new TELL("Factory", "GET_DEVICE_ID");
                tell.Execute();
                new STOP("Factory").Execute();
                Assert.Equal("358240051111110", tell.GetResponseParameterValue("DEVICE_ID"));
                Assert.DoesNotContain("app:running=Factory", File.ReadAllLines(state));
            }
            finally
            {
                app.Stop();
            }
        }

        [Fact]
        public void CommandFailsWithItsPnPErrorWhenNoPhoneListens()
        {
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            StartManager($"1 NETWORK 127.0.0.1:{port}\n");

            PING ping = new PING { MaxRetries = 1 };
            ping.Build();
            Stopwatch watch = Stopwatch.StartNew();
            TestCommandException error = Assert.Throws<TestCommandException>(() => ping.Execute(1, Kind.NETWORK, 2000, 2000));
            Assert.Equal(TestCommandResponseCode.SendDataFailed, error.ResponseCode);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void ReadWithoutAByteTargetKeepsTheReplyWhenThePhoneFallsSilent()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                PnPDeviceManager manager = StartManager($"1 NETWORK 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}\n");
                Assert.True(manager.WaitForArrival(1, Kind.NETWORK, 1000));
                Assert.True(manager.Connect(1, Kind.NETWORK, null));
                using (Socket phoneSide = listener.AcceptSocket())
                {
                    phoneSide.Send(new byte[] { 0x4F, 0x4B });
                    string reply, errMsg;
                    int errCode;
                    Assert.True(manager.Read(1, Kind.NETWORK, 500, -1, out reply, out errMsg, out errCode), errMsg);
                    Assert.Equal("4F4B", reply);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void UsbPortIsNotMappedToAnotherPortWhoseIdStartsWithIt()
        {
            NexTestUsbMapper mapper = NexTestUsbMapper.Instance;
            Dictionary<string, string> previous = NexTestUsbMapper.nextestDict;
            NexTestUsbMapper.nextestDict = new Dictionary<string, string> { { "PathPrefix1", "6&1a2b3c4d&0&10" } };
            try
            {
                Assert.Equal("PathPrefix2", mapper.FindNexTestMappingForUsbPort("6&1a2b3c4d&0&1"));
                Assert.Equal("PathPrefix1", mapper.FindNexTestMappingForUsbPort("6&1a2b3c4d&0&10"));
            }
            finally
            {
                NexTestUsbMapper.nextestDict = previous;
            }
        }
    }
}
