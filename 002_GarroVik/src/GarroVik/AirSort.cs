/*
 * Supplies comparison methods shaped to fit Comparison<T> for ordering device lists: by name, by
 * index, Bluetooth devices by device name, and a multi-key order for nearby devices. The methods
 * keep no state, so the one shared object reached through Instance gives the same results as any
 * other.
 */
using System;
using System.Linq;

namespace GarroVik
{
    //自定义排序类
    public class AirSort
    {
        private static AirSort _instance;
        /// <summary>
        /// Creates the shared object on first read and returns that same object on later reads.
        /// </summary>
        public static AirSort Instance
        {
            get
            {
                if (_instance == null) 
                {
                    _instance = new AirSort();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 在线排序设备
        /// </summary>
        /// <param name="aItem"></param>
        /// <param name="bItem"></param>
        /// <returns></returns>
        public int SortForDevice(AirDevice aItem, AirDevice bItem) 
        {
            // Case-insensitive, so "Alpha" and "alpha" compare as 0; string.Compare puts a null
            // name before any non-null one.
            return string.Compare(aItem.Name, bItem.Name,true);
        }

        /// <summary>
        /// Returns 0 for equal indexes or the same item; the order of equal indexes
        /// is not kept stable.
        /// </summary>
        public int SortForDeviceByIndex(AirDevice aitem, AirDevice bItem) 
        {
            // Ascending by Index: indexes 2 and 5 give -1, so the device with index 2 comes first.
            if (aitem.Index < bItem.Index)
            {
                return -1;
            }
            else if (aitem.Index == bItem.Index)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// 排序蓝牙设备
        /// </summary>
        /// <param name="aItem"></param>
        /// <param name="bItem"></param>
        /// <returns></returns>
        public int SortForBlueTooth(SeldeVia.BluetoothDevice aItem, SeldeVia.BluetoothDevice bItem)
        {
            // Case-insensitive comparison of the Bluetooth device names.
            return string.Compare(aItem.DeviceName, bItem.DeviceName, true);
        }

        /// <summary>
        /// 排序nearby设备
        /// </summary>
        /// <param name="aItem"></param>
        /// <param name="bItem"></param>
        /// <returns></returns>
        public int SortForNearby(AirDevice aItem, AirDevice bItem) { 
            // Any exception while reading the keys, such as from a null NetOption, makes the pair
            // compare as equal instead of aborting the sort.
            try
            {
                // Higher Tag sorts first: Tag 3 against Tag 1 returns -1, so the Tag 3 device
                // comes ahead.
                if (aItem.Tag > bItem.Tag) { 
                    return -1;
                }
                if (aItem.Tag < bItem.Tag) {
                    return 1;
                }
                // With equal Tags, a device with a Mail comes before one without.
                if (aItem.Mail.IsNotEmpty())
                {
                    if (bItem.Mail.IsNotEmpty())
                    {
                        //mail设备需要按mail地址排序
                        int byDisplayName = string.Compare(aItem.DisplayName, bItem.DisplayName, true);
                        // Among devices that both have a Mail, a tie on display name falls back to
                        // the case-insensitive Name.
                        if (0 == byDisplayName)
                        {
                            return string.Compare(aItem.Name, bItem.Name, true);
                        }
                        else 
                        {
                            return byDisplayName;
                        }
                    }
                    else 
                    {
                        //自己mail->无mail
                        return -1;
                    }
                }
                else if (!bItem.Mail.IsEmpty()) 
                {

                    //自己无mail->有mail
                    return 1;
                }
          
                {
                    // Devices without a Mail order by Name, and only same-named devices go on to
                    // the IP address.
                    int byName = string.Compare(aItem.Name, bItem.Name, true);
                    if (0 == byName)
                    {
                        string ip1 = aItem.NetOption.IPAddress;
                        string ip2 = bItem.NetOption.IPAddress;

                        // IP addresses are compared as text, not numerically, so a last part of 10
                        // sorts before a last part of 9.
                        return string.Compare(ip1, ip2, true);
                    }
                    else {
                        return byName;
                    }
                }
            }
            catch
            {
                return 0;
            }
        }

    }
}
