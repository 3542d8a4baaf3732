/*
 * Provides comparison methods for sorting devices, reached through a shared instance created on
 * first use. Each method returns negative, zero or positive, matching the Comparison<T> shape that
 * List.Sort takes. Devices can be ordered by name ignoring case or by index, and Bluetooth devices
 * by device name. Nearby devices use a layered rule.
 */
using SeldeVia;
using System;
using System.Linq;

namespace GarroVik
{
    public class AirSort
    {
        private static AirSort _instance;
        public static AirSort Instance 
        {
            get
            {
                // The instance is built on the first read and returned on every read after that.
                if (_instance == null)
                    _instance = new AirSort();
                return _instance;
            }
        }

        /// <summary>
        /// The final true argument makes the comparison ignore case, so "alpha" and "Alpha" give 0.
        /// </summary>
        public int SortForDevice(AirDevice aItem, AirDevice bItem)
        {
            return string.Compare(aItem.Name, bItem.Name, true);
        }

        /// <summary>
        /// Orders by ascending index; equal indexes, and an item compared with itself, give 0.
        /// </summary>
        public int SortForDeviceByIndex(AirDevice aitem, AirDevice bItem)
        {
            if (aitem.Index < bItem.Index)
                return -1;
            else if (aitem.Index > bItem.Index)
                return 1;
            else
                return 0;
        }

        public int SortForBlueTooth(BluetoothDevice aItem, BluetoothDevice bItem)
        {
            return string.Compare(aItem.DeviceName, bItem.DeviceName, true);
        }

        /// <summary>
        /// Ordering rules: a higher Tag sorts first. On equal Tags, items with Mail come before
        /// those without. Two items with Mail order by DisplayName, then Name. Two without Mail
        /// order by Name, then IP address. Example: Tag 3 against Tag 1 returns -1, so the Tag 3
        /// item comes first.
        /// </summary>
        public int SortForNearby(AirDevice aItem, AirDevice bItem)
        {
            try
            {
                if (aItem.Tag > bItem.Tag)
                    return -1;
                else if (aItem.Tag < bItem.Tag)
                    return 1;
                else if (aItem.Mail.IsNotEmpty())
                {
                    if (bItem.Mail.IsNotEmpty())
                    {
                        int comDis = string.Compare(aItem.DisplayName, bItem.DisplayName, true);
                        if (comDis == 0)
                            return string.Compare(aItem.Name, bItem.Name, true);
                        else
                            return comDis;
                    }
                    else
                        return -1;
                }
                else if (!bItem.Mail.IsEmpty())
                    return 1;
                else
                {
                    int comDis = string.Compare(aItem.Name, bItem.Name, true);

                    if (comDis == 0)
                    {
                        // Reached only when neither item has Mail and their names match ignoring
                        // case.
                        string aIP = aItem.NetOption.IPAddress;
                        string bIP = bItem.NetOption.IPAddress;
                        return string.Compare(aIP, bIP, true);
                    }
                    else
                        return comDis;
                }
            }
            catch
            { }

            // Any exception in the comparisons ends here and reports the pair as equal, for
            // example a null NetOption on a name tie.
            return 0;
        }
    }
}
