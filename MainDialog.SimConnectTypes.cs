/*
 * Declares the numeric identifiers and fixed-layout data records that the dialog uses to exchange
 * raw data with unmanaged code, plus a small gzip helper. The enums give integer ids for requests,
 * data definitions, events and notification groups. The structs use sequential layout with 1-byte
 * packing, so each field lands at an exact byte offset in a raw data block. Compressor does not
 * depend on the dialog. Compress emits a 4-byte length prefix followed by gzip data, and
 * Decompress reads that prefix to size its output, so the two only work as a pair.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BellaRia {
    public partial class MainDialog : System.Windows.Forms.Form {
        /// <summary>
        /// The members before NATIVE_AI_DATA_BASE take implicit values 0 through 32, in declaration
        /// order. Inserting or reordering a member shifts every later value, but the explicitly
        /// numbered blocks keep their values.
        /// </summary>
        public enum DATA_REQUESTS : int {
            NO_REQUEST,
            REQUEST_GENERIC_REMOVE,
            ONE_SECOND_LOOP,
            USER_DATA_LOOP,
            REQUEST_AC_DATA,
            REQUEST_ALL_AI_DATA,
            REQUEST_AIRPORT_LIST,
            REQUEST_OBJECT_CHECK,
            REQUEST_RELEASE_CONTROL,
            CREATE_PARKED_AIRCRAFT,
            REQUEST_PARKED_AIRCRAFT_DATA,
            CREATE_STATIC_AIRCRAFT,
            REQUEST_STATIC_AIRCRAFT_DATA,
            CREATE_OFFLINE_AIRCRAFT,
            REQUEST_OFFLINE_AIRCRAFT_DATA,
            REPLACE_OFFLINE_AIRCRAFT,
            REPLACE_OFFLINE_AIRCRAFT_DATA,
            CREATE_OFFLINE_ENROUTE_AIRCRAFT,
            REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA,
            CREATE_HELIPAD_OBJECT,
            CREATE_HELIPAD_OBJECT_DATA,
            CREATE_LIVE_AIRCRAFT,
            CREATE_SIMAI_AIRCRAFT,
            MOVE_STATIC_AIRCRFAT,
            GE_ONE_SECOND_LOOP,
            SYSTEM_STATE,
            SET_AI_SLIDERS,
            SET_AI_SLIDERS_ZERO,
            SET_FLIGHTPLAN,
            AC_SET_HEADING,
            MARKER_CREATE,
            REQUEST_EXIT_OPEN,
            REQUEST_TIME,
            /// <summary>
            /// Each BASE/END pair reserves a numeric block, for example 1000 to 2999 (2000 ids) or
            /// 8000 to 8499 (500 ids). The blocks do not overlap each other or the low implicit
            /// values.
            /// </summary>
            NATIVE_AI_DATA_BASE = 1000,
            NATIVE_AI_DATA_END = 2999,
            OFFLINE_AI_DATA_BASE = 3000,
            OFFLINE_AI_DATA_END = 5999,
            FSX_HELO_DATA_BASE = 6000,
            FSX_HELO_DATA_END = 6999,
            AI_CHASER_LOOP_BASE = 7000,
            AI_CHASER_LOOP_END = 7999,
            CREATE_AI_CHASER_BASE = 8000,
            CREATE_AI_CHASER_END = 8499,
        }

        /// <summary>
        /// Values run implicitly from 0 (AC_POSITIONSTRUCT) to 14 (AC_COMBUSTION).
        /// </summary>
        public enum DEFINITIONS : int {
            AC_POSITIONSTRUCT,
            AI_DATASTRUCT,
            AIWAYPOINTS,
            ACNAME,
            AC_DATA,
            AC_HEADING,
            EXITSTRUCT,
            CHECK_OBJECT,
            REPOSITION_STRUCT,
            REPOSITION_STRUCT_PBH,
            TIMEDATA,
            AC_LLAGLSTRUCT,
            AC_PBHSTRUCT,
            AC_LLASTRUCT,
            AC_COMBUSTION,
        }

        /// <summary>
        /// Values are implicit from 0. FREEZE_LATITUDE_LONGITUDE_TOGGLE (8) and
        /// FREEZE_LAT_LON_TOGGLE (49) are separate ids.
        /// </summary>
        public enum EVENTS : int {
            PAUSE,
            ADDED_OBJECT,
            REMOVED_OBJECT,
            CRASHED,
            RELOAD_USER_AIRCRAFT,
            SITUATION_RESET,
            AIRCRAFT_LOADED,
            SIMSTART,
            FREEZE_LATITUDE_LONGITUDE_TOGGLE,
            FREEZE_ALTITUDE_TOGGLE,
            FREEZE_ATTITUDE_TOGGLE,
            POS_CHANGE,
            SLEW_ON,
            SLEW_OFF,
            AXIS_SLEW_AHEAD_SET,
            AXIS_SLEW_SIDEWAYS_SET,
            AXIS_SLEW_HEADING_SET,
            AXIS_SLEW_ALT_SET,
            AXIS_SLEW_BANK_SET,
            AXIS_SLEW_PITCH_SET,
            GEAR_UP,
            GEAR_DOWN,
            VIEW_MODE,
            VIEW_RESET,
            PREV_SUB_VIEW,
            NEXT_SUB_VIEW,
            VIEW_COCKPIT_FORWARD,
            VIEW_VIRTUAL_COCKPIT_FORWARD,
            MOUSE_LOOK_TOGGLE,
            PAN_LEFT,
            PAN_RIGHT,
            PAN_UP,
            PAN_DOWN,
            ZULU_YEAR_SET,
            ZULU_DAY_SET,
            ZULU_HOURS_SET,
            ZULU_MINUTES_SET,
            ENGINE_START,
            ENGINE_STOP,
            REQUEST_JETWAY,
            TOGGLE_AIRCRAFT_EXIT,
            TOGGLE_MASTER_BATTERY_ALTERNATOR,
            STROBE_TOGGLE,
            LANDING_TOGGLE,
            BEACON_TOGGLE,
            NAV_TOGGLE,
            TAXI_TOGGLE,
            SPOILERS_SET,
            BRAKES,
            FREEZE_LAT_LON_TOGGLE,
        }

        /// <summary>
        /// Values are implicit, 0 to 4.
        /// </summary>
        public enum NOTIFICATION_GROUPS : int {
            GROUP_VIEW,
            GROUP_TIME,
            GROUP_SLEW,
            GROUP_SYSTEMS,
            GROUP_FREEZE,
        }

        /// <summary>
        /// Pack = 1 removes all padding, so a struct's size is just the sum of its fields (8 bytes
        /// for each double or long, 4 for each int). This record is 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acHeadingStruct {
            public double heading;
        }

        /// <summary>
        /// 3 doubles plus a 64-bit long give 32 bytes. simOnGround is an integer field, not a bool,
        /// so it reads a full 8-byte value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acLLAGLStruct {
            public double latitude;
            public double longitude;
            public double altitude;
            public long simOnGround;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acLLAStruct {
            public double latitude;
            public double longitude;
            public double altitude;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acPBHStruct {
            public double pitch;
            public double bank;
            public double heading;
        }

        /// <summary>
        /// 16 doubles, 9 longs and one more double give 208 bytes. gearHandlePos is a double
        /// sitting between long fields, so changing its type would shift the offset of every field
        /// after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acPositionStruct {
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double pitch;
            public double bank;
            public double heading;
            public double speed;
            public double ias;
            public double vs;
            public double velocityBodyX;
            public double velocityBodyY;
            public double velocityBodyZ;
            public double windSpeed;
            public double temperature;
            public double visibility;
            public long precipState;
            public long precipRate;
            public long dayOfWeek;
            public long engCombustion;
            public long throttlePos;
            public long flapsHandlePos;
            public long afterBurnerStage;
            public double gearHandlePos;
            public long isGearRetractable;
            public long onGround;
        }

        /// <summary>
        /// With the default Ansi character set, each ByValTStr field is an inline 256-byte buffer,
        /// so the record is 512 bytes. A string holds at most 255 characters plus its terminator,
        /// and longer text is cut off when marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acStruct {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string category;
        }

        /// <summary>
        /// Numeric fields come first and the fixed-size strings come last. Field order and types
        /// must line up exactly with the incoming data block, because any mismatch misreads every
        /// field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct aiDataStruct {
            public long etd;
            public long eta;
            public long isUserSim;
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double speed;
            public double pitch;
            public double bank;
            public double heading;
            public double velocityBodyX;
            public double velocityBodyY;
            public double velocityBodyZ;
            public double ias;
            public double vs;
            public double maxMach;
            public long engCombustion;
            public long throttlePos;
            public long flapsHandlePos;
            public long afterBurnerStage;
            public double gearHandlePos;
            public long isGearRetractable;
            public long isOnGround;
            public double wingSpan;
            public double pushbackOffsetX;
            public double pushbackOffsetY;
            public double pushbackOffsetZ;
            public double staticCgToGround;
            public double staticPitch;
            /// <summary>
            /// currentWaypoint is a 4-byte int. Because of Pack = 1, title begins immediately after
            /// it with no alignment gap.
            /// </summary>
            public int currentWaypoint;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcAirline;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcModel;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string flightNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string trafficState;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string fromAirport;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string toAirport;
        }

        /// <summary>
        /// Unlike aiDataStruct, the strings come first here (2 × 256 + 3 × 64 bytes), followed by
        /// the doubles and the long.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct checkObjectStruct {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string category;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string fromIcao;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string trafficState;
            public double latitude;
            public double longitude;
            public double altAGL;
            public double wingSpan;
            public double pushbackOffsetZ;
            public long isUserSim;
        }

        /// <summary>
        /// Private records like this one and exitStruct are only reachable from inside MainDialog.
        /// combustionStruct is 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct combustionStruct {
            public double combustion_1;
            public double rotorRpm_1;
        }

        /// <summary>
        /// Four doubles give 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct exitStruct {
            public double exitOpen_0;
            public double exitOpen_1;
            public double exitOpen_2;
            public double exitOpen_3;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct nameStruct {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcAirline;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string flightNumber;
        }

        /// <summary>
        /// Unlike acLLAGLStruct, this record adds a heading. onGround stays a 64-bit integer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct repositionStruct {
            public double latitude;
            public double longitude;
            public double altitude;
            public double heading;
            public long onGround;
        }

        /// <summary>
        /// Pitch and bank follow heading here, while acPBHStruct orders them pitch, bank, heading.
        /// Values must be filled by field name, not by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct repositionStructPbh {
            public double latitude;
            public double longitude;
            public double altitude;
            public double heading;
            public double pitch;
            public double bank;
            public long onGround;
        }

        /// <summary>
        /// Four 32-bit ints give 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct timeStruct {
            public int time;
            public int dayOfYear;
            public int year;
            public int offset;
        }
    }

    public class Compressor {
        /// <summary>
        /// The output is the original length as 4 bytes followed by the gzip stream. For example,
        /// 100 input bytes that compress to 30 bytes produce a 34-byte array whose first 4 bytes
        /// encode 100.
        /// </summary>
        public static Byte[] Compress(Byte[] buffer) {
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so that closing the gzip stream does not close ms, which must
            // still be read afterwards.
            GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress, true);
            zipStream.Write(buffer, 0, buffer.Length);
            // Closing flushes the remaining compressed data and the gzip trailer into ms. Reading
            // ms before this would yield an incomplete stream.
            zipStream.Close();
            ms.Position = 0;
            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);
            byte[] final = new byte[compressed.Length + 4];
            Buffer.BlockCopy(compressed, 0, final, 4, compressed.Length);
            // BitConverter uses the machine's byte order, and Decompress reads the prefix with the
            // same converter, so the prefix round-trips on the same architecture.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, final, 0, 4);
            return final;
        }

        /// <summary>
        /// Expects the layout Compress produces. An array shorter than 4 bytes makes ToInt32 throw,
        /// and the gzip data must start at index 4.
        /// </summary>
        public static Byte[] Decompress(Byte[] gzBuffer) {
            MemoryStream ms = new MemoryStream();
            int msgLength = BitConverter.ToInt32(gzBuffer, 0);
            ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

            // The output size comes entirely from the prefix. A negative prefix makes this
            // allocation throw, and a prefix of 0 returns an empty array.
            byte[] buffer = new byte[msgLength];

            // ms was just written to, so its position is rewound to the start before the gzip
            // reader consumes it.
            ms.Position = 0;
            GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress);
            int offset = 0;
            int read;
            // Read may return fewer bytes than requested, so this loops until the buffer is full
            // or the stream ends. If the data decompresses to fewer bytes than the prefix states,
            // the remaining bytes stay zero, and any excess beyond the prefix is never read.
            while (offset < buffer.Length && (read = zipStream.Read(buffer, offset, buffer.Length - offset)) > 0) {
                offset += read;
            }

            return buffer;
        }
    }
}
