// Stand-in for the ZXing.Net.Mobile.Forms package, which no registry serves: only the members the
// phone app's ScanQrPage uses. The phone stand-in hands camera frames to HandleFrame; they are
// decoded for QR codes with ZXing.Net while the view is scanning and analysing.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// A camera view that reads QR codes from the frames it is given.
    /// </summary>
    public class ZXingScannerView : View
    {
        /// <summary>The bindable property behind <see cref="Result"/> (two-way by default).</summary>
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(
            nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);

        /// <summary>The bindable property behind <see cref="IsScanning"/>.</summary>
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        /// <summary>The bindable property behind <see cref="IsAnalyzing"/>.</summary>
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(
            nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        private readonly BarcodeReaderGeneric _reader = new BarcodeReaderGeneric
        {
            AutoRotate = true,
            Options = new DecodingOptions
            {
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                TryHarder = true
            }
        };

        private readonly object _decodeSync = new object();

        /// <summary>Handles a code that was read.</summary>
        public delegate void ScanResultDelegate(Result result);

        /// <summary>
        /// Raised, on the thread that handed over the frame, for each code read.
        /// </summary>
        public event ScanResultDelegate OnScanResult;

        /// <summary>The last code read.</summary>
        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        /// <summary>Whether the camera is on; frames are decoded only while it is.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>Whether frames are decoded while scanning; true by default.</summary>
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        /// <summary>
        /// Decodes a camera frame of width × height pixels, 4 bytes each in R, G, B, A order, when
        /// the view is scanning and analysing. A QR code found sets <see cref="Result"/> and raises
        /// <see cref="OnScanResult"/>; returns whether one was found.
        /// </summary>
        public bool HandleFrame(byte[] rgba32Pixels, int width, int height)
        {
            if (rgba32Pixels == null)
                throw new ArgumentNullException(nameof(rgba32Pixels));
            if (width <= 0 || height <= 0 || rgba32Pixels.Length < width * height * 4)
                throw new ArgumentException("The frame does not hold width × height RGBA32 pixels.", nameof(rgba32Pixels));

            if (!IsScanning || !IsAnalyzing)
                return false;

            Result result;
            lock (_decodeSync)
            {
                var source = new RGBLuminanceSource(rgba32Pixels, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
                result = _reader.Decode(source);
            }
            if (result == null)
                return false;

            Result = result;
            OnScanResult?.Invoke(result);
            return true;
        }
    }
}
