// Stand-in for the FMOD core C# API (namespace FMOD): result codes, GUIDs, 3D attribute structs and
// the core System handle. There is no sound device here; the core system reports FMOD's
// "no sound" output (one driver, 48 kHz stereo).
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
    /// <summary>
    /// Only some of FMOD's result codes are here, and their numbers differ: ERR_FILE_NOTFOUND is 1
    /// here, while 1 is ERR_BADCOMMAND in FMOD, so values cast to int do not match FMOD's.
    /// </summary>
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND,
        ERR_UNINITIALIZED,
    }

    public enum SPEAKERMODE
    {
        DEFAULT,
        RAW,
        MONO,
        STEREO,
        QUAD,
        SURROUND,
        _5POINT1,
        _7POINT1,
        _7POINT1POINT4,
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    public struct GUID : global::System.IEquatable<GUID>
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public GUID(global::System.Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = global::System.BitConverter.ToInt32(b, 0);
            Data2 = global::System.BitConverter.ToInt32(b, 4);
            Data3 = global::System.BitConverter.ToInt32(b, 8);
            Data4 = global::System.BitConverter.ToInt32(b, 12);
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        // A stable GUID for a path: the MD5 of its UTF-8 bytes (same path, same GUID).
        internal static GUID FromPath(string path)
        {
            using (MD5 md5 = MD5.Create())
                return new GUID(new global::System.Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path))));
        }

        private global::System.Guid ToGuid()
        {
            byte[] b = new byte[16];
            global::System.BitConverter.GetBytes(Data1).CopyTo(b, 0);
            global::System.BitConverter.GetBytes(Data2).CopyTo(b, 4);
            global::System.BitConverter.GetBytes(Data3).CopyTo(b, 8);
            global::System.BitConverter.GetBytes(Data4).CopyTo(b, 12);
            return new global::System.Guid(b);
        }

        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;
        public override bool Equals(object obj) => obj is GUID other && Equals(other);
        public override int GetHashCode() => Data1 ^ Data2 ^ Data3 ^ Data4;
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
        public override string ToString() => ToGuid().ToString("B");
    }

    /// <summary>Core system handle. Without a device it reports FMOD's "no sound" output.</summary>
    public struct System
    {
        public RESULT getNumDrivers(out int numdrivers)
        {
            numdrivers = 1;
            return RESULT.OK;
        }

        public RESULT getDriver(out int driver)
        {
            driver = 0;
            return RESULT.OK;
        }

        /// <summary>
        /// namelen is ignored, so the name is never cut to that length as FMOD's wrapper does; any
        /// id but 0 gives ERR_INVALID_PARAM.
        /// </summary>
        public RESULT getDriverInfo(int id, out string name, int namelen, out global::System.Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels)
        {
            guid = global::System.Guid.Empty;
            if (id != 0)
            {
                name = null;
                systemrate = 0;
                speakermode = SPEAKERMODE.DEFAULT;
                speakermodechannels = 0;
                return RESULT.ERR_INVALID_PARAM;
            }
            name = "NoSound Driver";
            systemrate = 48000;
            speakermode = SPEAKERMODE.STEREO;
            speakermodechannels = 2;
            return RESULT.OK;
        }
    }
}
