// Stand-in for the Symbol barcode scanner of the handheld device, which can't be had here. It holds
// only what FormRouter uses. While EnableScanner is true, each line typed on standard input is one
// read, raised as OnRead on the thread that enabled the scanner (the window's thread).
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Symbol
{
    public enum Results { SUCCESS }
}

namespace Symbol.Barcode
{
    public enum DisabledEnabled { Disabled, Enabled }
    public enum CodeIdTypes { None }
    public enum ScanTypes { Foreground }
    public enum DecoderTypes { CODE39 }

    public class Code39Params
    {
        public bool Code32Prefix, Concatenation, ConvertToCode32, FullAscii, Redundancy, ReportCheckDigit, VerifyCheckDigit;
    }

    public class DecoderParams
    {
        public DisabledEnabled CODABAR, CODE128, CODE39, D2OF5, EAN13, EAN8, I2OF5, KOREAN_3OF5, MSI, UPCA, UPCE0;
        public Code39Params CODE39Params = new Code39Params();
    }

    public class ScanParams
    {
        public int BeepFrequency, BeepTime, LedTime;
        public CodeIdTypes CodeIdType;
        public ScanTypes ScanType;
        public string WaveFile;
    }

    public class ReaderData
    {
        public Results Result;
        public string Text;
        public DecoderTypes Type;
    }

    public class BarcodeStatus
    {
    }

    public class Barcode : Component
    {
        public delegate void ScannerReadEventHandler(object sender, ReaderData readerData);
        public delegate void ScannerStatusEventHandler(object sender, BarcodeStatus barcodeStatus);

        public event ScannerReadEventHandler OnRead;
        // The stand-in has no device status to report.
        public event ScannerStatusEventHandler OnStatus { add { } remove { } }

        public DecoderParams DecoderParameters = new DecoderParams();
        public ScanParams ScanParameters = new ScanParams();

        private bool enabled;
        // Created on the thread that first enables the scanner; reads are invoked through it.
        private Control windowThread;

        public bool EnableScanner
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (enabled && windowThread == null)
                {
                    windowThread = new Control();
                    windowThread.CreateControl();
                    new Thread(ReadInput) { IsBackground = true }.Start();
                }
            }
        }

        private void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                windowThread.BeginInvoke(new Action<string>(Read), line);
        }

        private void Read(string text)
        {
            if (enabled && OnRead != null)
                OnRead(this, new ReaderData { Result = Results.SUCCESS, Text = text, Type = DecoderTypes.CODE39 });
        }
    }
}
