// Stand-in for Steamworks.NET (SteamInput, SteamFriends): no Steam client runs here, so Steam Input never
// initialises, no Steam controller is connected, and the overlay cannot open.
namespace Steamworks
{
    public struct InputHandle_t
    {
        public ulong m_InputHandle;
    }

    public struct InputDigitalActionHandle_t
    {
        public ulong m_InputDigitalActionHandle;
    }

    public struct InputDigitalActionData_t
    {
        public byte bState;
        public byte bActive;
    }

    public enum ESteamInputType
    {
        k_ESteamInputType_Unknown,
        k_ESteamInputType_XBox360Controller,
        k_ESteamInputType_XBoxOneController,
        k_ESteamInputType_PS4Controller
    }

    public static class SteamInput
    {
        /// <summary>False: there is no Steam client to connect to.</summary>
        public static bool Init() => false;

        public static void RunFrame()
        {
        }

        /// <summary>Number of Steam controllers written to handlesOut: always 0.</summary>
        public static int GetConnectedControllers(InputHandle_t[] handlesOut) => 0;

        /// <summary>No controller: the zero handle.</summary>
        public static InputHandle_t GetControllerForGamepadIndex(int nIndex) => default;

        public static InputDigitalActionHandle_t GetDigitalActionHandle(string pszActionName) => default;

        /// <summary>Not pressed, not active.</summary>
        public static InputDigitalActionData_t GetDigitalActionData(InputHandle_t inputHandle, InputDigitalActionHandle_t digitalActionHandle) => default;

        public static ESteamInputType GetInputTypeForHandle(InputHandle_t inputHandle) => ESteamInputType.k_ESteamInputType_Unknown;
    }

    public static class SteamFriends
    {
        /// <summary>Does nothing: the Steam overlay is not available without the Steam client.</summary>
        public static void ActivateGameOverlay(string pchDialog)
        {
        }
    }
}
