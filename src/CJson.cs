/*
 * Serializes a list into a JSON object holding one array named by jsonName, which is inserted
 * unescaped, so callers can splice in extra members. Each element becomes an object of all its
 * public properties, with names and values escaped by JsonConvert.ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Newtonsoft.Json;


public class CJson
{
    public string ToJsonString<T>(string jsonName, IList<T> IL)
    {
        StringBuilder Json = new StringBuilder();
        Json.Append("{\"" + jsonName + "\":[");
        if (IL.Count > 0)
        {
            for (int i = 0; i < IL.Count; i++)
            {
                // T needs a public parameterless constructor; this fresh instance only supplies
                // the property list, and the values are read from IL[i].
                T obj = Activator.CreateInstance<T>();
                Type model = obj.GetType();
                PropertyInfo[] PI = model.GetProperties();
                Json.Append("{");
                for (int j = 0; j < PI.Length; j++)
                {
                    string colValue="";
                    // A null property becomes an empty string and any other value goes through
                    // ToString, so an int 5 is written as "5".
                    if(PI[j].GetValue(IL[i], null)!=null)
                    { colValue = PI[j].GetValue(IL[i], null).ToString(); }
                    Json.Append(JsonConvert.ToString(PI[j].Name) + ":" + JsonConvert.ToString(colValue));
                    if (j < PI.Length - 1)
                    {
                        Json.Append(",");
                    }
                }
                Json.Append("}");
                if (i < IL.Count - 1)
                {
                    Json.Append(",");
                }
            }
        }
        Json.Append("]}");
        return Json.ToString();
    }
}
