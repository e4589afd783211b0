/*
 * Plain data holders: one describes a read card and its tracks, the other the reader's identity,
 * firmware and battery state.
 */
namespace Shared
{
    public class ASCCardInfo
    {
        public ASCCardType cardType;
        public byte[] atr;
        public bool track1Read, track2Read, track3Read;
        public RFCard rfCard;
    }

    public class ASCDeviceInfo
    {
        /// <summary>
        /// Values for batteryChargingState. getInfo falls back to CHARGE_DONE when the voltage
        /// reply is too short.
        /// </summary>
        public const int CHARGING = 0;
        public const int NOT_CHARGING = 1;
        public const int CHARGE_DONE = 2;

        public string ident;
        public string serialNumber;
        public int firmwareVersion;
        public string firmwareVersionString;
        public float batteryCapacity;
        public float batteryVoltage;
        public int batteryChargingState;
    }
}
