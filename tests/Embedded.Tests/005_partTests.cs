extern alias part;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using Module1 = part::Module1;
using Scanner = part::Scanner;
using SdkRoot = part::SdkRoot;

namespace Embedded.Tests
{
    [Collection("melvania board")]
    public unsafe class PartTests
    {
        // In the collection of 007's tests: a new sdkInterface hooks ProcessC3D's static events.
        // The scanner bridge as the program joins it: the SDK's status callbacks write into the
        // Scanner that pScanner points at, and the Scanner keeps its sdkInterface at offset 4.
        [Fact]
        public void ScannerBridgeFillsTheScannerAndDeletesTheScanThroughTheSdk()
        {
            byte* scanner = (byte*)Marshal.AllocHGlobal(sizeof(Scanner));
            string scanFile = Path.GetTempFileName();
            try
            {
                for (int i = 0; i < sizeof(Scanner); i++)
                    scanner[i] = 0;
                Module1.pScanner = (Scanner*)scanner;
                Module1.OnInitScannerDone(true);
                Module1.OnScanPctDone(55);
                Module1.OnScanComplete(true);
                Module1.OnProcessPctDone(80);
                Module1.OnProcessComplete(false);
                Assert.True(*(bool*)(scanner + 20));
                Assert.Equal(55, *(int*)(scanner + 24));
                Assert.True(*(bool*)(scanner + 28));
                Assert.Equal(80, *(int*)(scanner + 32));
                Assert.Equal(2, *(int*)(scanner + 36));
                Module1.OnProcessComplete(true);
                Assert.Equal(1, *(int*)(scanner + 36));

                SdkRoot* root = Module1.SdkRootConstructor((SdkRoot*)(scanner + 4));
                Assert.Null(Module1.SdkRootGet(root));
                var sdk = new TestSDK.sdkInterface { m_lastC3D = scanFile };
                Module1.SdkRootAssign(root, sdk);
                Assert.Same(sdk, Module1.SdkRootGet(root));
                // No points file was processed, so only the scan file goes and the call answers false.
                Assert.False(Module1.ScannerDeleteScanFiles((Scanner*)scanner));
                Assert.False(File.Exists(scanFile));
                Module1.SdkRootDestructor(root);
            }
            finally
            {
                Module1.pScanner = null;
                File.Delete(scanFile);
                Marshal.FreeHGlobal((System.IntPtr)scanner);
            }
        }
    }
}
