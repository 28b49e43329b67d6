using System.Collections.ObjectModel;

namespace DrameTo.Helpers
{
    /// <summary>
    /// Fixed option lists and codes for camera settings screens. The collections are shared static
    /// instances, so changing one changes it for every binding.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The resolution 1080P.
        /// </summary>
        private const string Res1080PValue = "1920x1080";

        /// <summary>
        /// The resolution 720P.
        /// </summary>
        private const string Res720PValue = "1280x720";

        /// <summary>
        /// The resolution D1.
        /// </summary>
        private const string ResD1Value = "D1";

        /// <summary>
        /// The resolution VGA.
        /// </summary>
        private const string ResVgaValue = "VGA";

        /// <summary>
        /// The resolution nHD.
        /// </summary>
        private const string ResNhdValue = "640x360";

        /// <summary>
        /// The resolution CIF.
        /// </summary>
        private const string ResCifValue = "CIF";

        /// <summary>
        /// The resolution QVGA.
        /// </summary>
        private const string ResQvgaValue = "QVGA";

        /// <summary>
        /// Ids for different styles of dalsanix HTTP commands
        /// </summary>
        public enum DalsanixTypeId
        {
            /// <summary>
            /// Ids for the two styles of commands. The matching string codes are SUNELLHISICODE and
            /// SUNELLNDAACODE.
            /// </summary>
            Hisilicon,
            NDAA
        }

        /// <summary>
        /// The rated frame rate of the NTSC video system.
        /// </summary>
        public const int FPS_NTSC = 30;

        /// <summary>
        /// The rated frame rate of the PAL video system.
        /// </summary>
        public const int FPS_PAL = 25;

        /// <summary>
        /// Timeouts of camera actions that restart the camera.
        /// </summary>
        public static class Timeout
        {
            public static class Milliseconds
            {
                public const int Timeout70S = 70000;
            }
        }

        /// <summary>
        /// The hisilicon type id
        /// </summary>
        private const string DalsanixHisiCodeValue = "0804";

        /// <summary>
        /// The NDAA type id
        /// </summary>
        private const string DalsanixNdaaCodeValue = "1607";

        /// <summary>
        /// The Hisilicon type id
        /// </summary>
        public static string SUNELLHISICODE { get { return DalsanixHisiCodeValue; } }

        /// <summary>
        /// The NDAA type id
        /// </summary>
        public static string SUNELLNDAACODE { get { return DalsanixNdaaCodeValue; } }

        /// <summary>
        /// The Hisilicon stream 1 values
        /// </summary>
        private static readonly ObservableCollection<string> Stream1ResItemsValue =
        [
            Res1080PValue,
            Res720PValue,
        ];
        public static ObservableCollection<string> Stream1ResItems { get { return Stream1ResItemsValue; } }

        /// <summary>
        /// The Hisilicon stream 2 values
        /// </summary>
        private static readonly ObservableCollection<string> Stream2ResItemsValue =
        [

            ResD1Value,
            ResVgaValue,
            ResNhdValue,
            ResCifValue,
            ResQvgaValue,
        ];

        public static ObservableCollection<string> Stream2ResItems { get { return Stream2ResItemsValue; } }

        /// <summary>
        /// The Hisilicon stream 3 values
        /// </summary>
        private static readonly ObservableCollection<string> Stream3ResItemsValue =
        [
            ResVgaValue,
            ResCifValue,
            ResQvgaValue,
        ];

        public static ObservableCollection<string> Stream3ResItems { get { return Stream3ResItemsValue; } }

        /// <summary>
        /// The shutter speed list of all possible values
        /// </summary>
        private static readonly ObservableCollection<string> AvailableShutterSpeedItemsValue =
        [
            "1/1",
            "1/2",
            "1/5",
            "1/10",
            "1/12.5",
            "1/15",
            "1/20",
            "1/25",
            "1/30",
            "1/50",
            "1/60",
            "1/100",
            "1/120",
            "1/125",
            "1/150",
            "1/200",
            "1/250",
            "1/500",
            "1/1000",
            "1/2000",
            "1/5000",
            "1/10000",
            "1/20000",
            "1/50000",
            "1/100000",
            "1/200000"


        ];

        public static ObservableCollection<string> AvailableShutterSpeedItems { get { return AvailableShutterSpeedItemsValue; } }


        /// <summary>
        /// The resolution 1080P
        /// </summary>
        public static string RES1080P { get { return Res1080PValue; } }

        /// <summary>
        /// The resolution 720P.
        /// </summary>
        public static string RES720P { get { return Res720PValue; } }

        /// <summary>
        /// The resolution D1.
        /// </summary>
        public static string RESD1 { get { return ResD1Value; } }

        /// <summary>
        /// The resolution VGA.
        /// </summary>
        public static string RESVGA { get { return ResVgaValue; } }

        /// <summary>
        /// The resolution nHD.
        /// </summary>
        public static string RESNHD { get { return ResNhdValue; } }

        /// <summary>
        /// The resolution CIF.
        /// </summary>
        public static string RESCIF { get { return ResCifValue; } }

        /// <summary>
        /// The resolution QVGA.
        /// </summary>
        public static string RESQVGA { get { return ResQvgaValue; } }
    }
}
