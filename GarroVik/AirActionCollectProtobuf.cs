/*
 * Merges a batch of JSON strings into one JSON object. The object holds the machine's MAC address,
 * the caller's IP and a "list" array. That array gets the first entry of each input's own "list".
 * Inputs are skipped when they are empty, parse to null or have no "list". Parse and cast failures
 * are logged and skipped too, so one bad string never stops the batch.
 */
using System;
using System.Collections.Generic;
using SeldeVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    class AirActionCollectProtobuf
    {
        public static string ConvertJsonToProtobuf(List<string> lstJson,string strIP)
        {
            // Null or empty input returns null, not an object with an empty list.
            if (lstJson == null || lstJson.Count == 0)
            {
                return null;
            }

            //组装protobuf的json
            JObject resultObj = new JObject();
            resultObj.Add("mac",Common.GetMacAddress());
            resultObj.Add("ip",strIP);
            JArray listArray = new JArray();
            foreach(String jsonString in lstJson){
                if(!String.IsNullOrEmpty(jsonString))
                try{
                    JObject rootObj = (JObject)JsonConvert.DeserializeObject(jsonString);
                    if(rootObj == null)
                    {
                        continue;
                    }

                    JArray json_head_list=(JArray)rootObj["list"];
                    if(json_head_list == null)
                    {
                        continue;
                    }

                    // Only the first element of each input list is kept, turned back into text. A
                    // list with no elements makes First null, and the exception is caught and
                    // logged below.
                    String tempStr=json_head_list.First.ToString();
                    listArray.Add(tempStr);
                }catch(Exception ex)
                {
                    Log.Warning(ex, "ConvertJsonToProtobuf1");
                }
            }

            if (listArray != null)
                resultObj.Add("list", listArray);

            return resultObj.ToString();
        }
    }
}
