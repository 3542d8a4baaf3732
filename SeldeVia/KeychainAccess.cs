/*
 * Stores and reads short strings in the iOS keychain as internet-password items, each addressed by
 * a service name plus an account that holds the caller's key. Every method builds a query from
 * service and account. find runs that query through SecKeyChain.QueryAsRecord and returns both the
 * found record and the query, so SetValue can either add a new item or update the found one. The
 * overloads without a server name fix the service to "GarroVik", which equals
 * ServerNameForGarroVik, so they reach the same items as the two-argument overloads given that
 * constant.
 */
using System.Collections.Generic;
using Security;
using Foundation;

namespace SeldeVia
{
    public static class KeychainAccess
    {
        /// <summary>
        /// These are public static fields, not constants, so any caller can reassign them and
        /// change which item later lookups target.
        /// </summary>
        public static string AutoTokenKey = "AutoToken";
        public static string AccountKey = "GarroVikAccount";
        public static string PRKKey = "PRK";
        public static string PUKKey = "PUK";
        public static string Setting = "Setting";
        public static string ServerNameForGarroVik = "GarroVik";

        /// <summary>
        /// Returns false with an empty string when find gets any status other than Success, whether
        /// the item is absent or the query itself failed; otherwise the stored bytes are decoded as
        /// UTF-8.
        /// </summary>
        public static bool GetValue(string key, out string value)
        {
            SecRecord data;
            var record = find(key, out data);
            if (record == null)
            {
                value = string.Empty;
                return false;
            }
            else
            {
                value = (NSString)NSString.FromData(record.ValueData, NSStringEncoding.UTF8);
                return true;
            }
        }

        public static void SetValue(string key, string value)
        {
            SecRecord data;
            var record = find(key, out data);
            // A missing item is added with Label also set. An existing item changes only its data,
            // because Update takes the original query as the match and the modified record as the
            // new values.
            if (record == null)
            {
                record = new SecRecord(SecKind.InternetPassword)
                {
                    Service = "GarroVik",
                    Label = "GarroVik",
                    Account = key,
                    ValueData = NSData.FromString(value)
                };
                SecKeyChain.Add(record);
            }
            else
            {
                record.ValueData = NSData.FromString(value);
                SecKeyChain.Update(data, record);
            }
        }

        public static void ClearValue(string key)
        {
            // Matches on service and account only; the status that Remove returns is not looked
            // at.
            SecKeyChain.Remove(new SecRecord(SecKind.InternetPassword)
            {
                Service = "GarroVik",
                Account = key
            });
        }

        /// <summary>
        /// The query is passed back through the out parameter because SetValue needs it again as
        /// the match argument of SecKeyChain.Update.
        /// </summary>
        static SecRecord find(string key, out SecRecord query)
        {
            query = new SecRecord(SecKind.InternetPassword)
            {
                Service = "GarroVik",
                Account = key
            };
            SecStatusCode status;
            var record = SecKeyChain.QueryAsRecord(query, out status);
            if (status == SecStatusCode.Success)
                return record;
            return null;
        }

        public static bool GetValue(string key, string serverName, out string value)
        {
            SecRecord data;
            var record = find(key, serverName, out data);
            if (record == null)
            {
                value = string.Empty;
                return false;
            }
            else
            {
                value = (NSString)NSString.FromData(record.ValueData, NSStringEncoding.UTF8);
                return true;
            }
        }

        public static void ClearValue(string key, string serverName)
        {
            SecKeyChain.Remove(new SecRecord(SecKind.InternetPassword)
            {
                Service = serverName,
                Account = key
            });
        }

        public static void SetValue(string key, string serverName, string value)
        {
            SecRecord data;
            var record = find(key, serverName, out data);
            if (record == null)
            {
                record = new SecRecord(SecKind.InternetPassword)
                {
                    Service = serverName,
                    Label = serverName,
                    Account = key,
                    ValueData = NSData.FromString(value)
                };
                SecKeyChain.Add(record);
            }
            else
            {
                record.ValueData = NSData.FromString(value);
                SecKeyChain.Update(data, record);
            }
        }

        /// <summary>
        /// Same lookup as the single-key find, with the service taken from serverName.
        /// </summary>
        static SecRecord find(string key, string serverName, out SecRecord query)
        {
            query = new SecRecord(SecKind.InternetPassword)
            {
                Service = serverName,
                Account = key
            };
            SecStatusCode status;
            var record = SecKeyChain.QueryAsRecord(query, out status);
            if (status == SecStatusCode.Success)
                return record;
            return null;
        }
    }
}
