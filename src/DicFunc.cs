/*
 * Reads typed values out of the string-keyed dic. Each getter first checks for the key and, if it
 * is missing, returns a fixed default: an empty string or the caller's default, 0, or midnight on
 * 2000-01-01. Otherwise it converts the stored object. dic must be assigned before any getter is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace SAPAddin
{
    //通过字段获取string，int，float值及时间类型的值
    class DicFunc
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public Dictionary<string, object> dic; // 保存一个字典集合
        public string GetString(string key)  //用传递过来的key，去字典索引，找对应值
        {
            string val;
            if (this.dic.Keys.Contains(key))
            {
                // The "as string" cast gives null rather than text when the stored value is not a
                // string, for example a boxed int 5.
                val = dic[key] as string; //去字典中找索引为key的值，返回，并转换为字符串类型
            }
            else
            {
                val = "";
            }
            return val; //返回值
        }
        public string GetString(string key,string strDefault)  //用传递过来的key，去字典索引，找对应值
        {
            string val;
            if (this.dic.Keys.Contains(key))
            {
                val = dic[key] as string; //去字典中找索引为key的值，返回，并转换为字符串类型
            }
            else
            {
                val = strDefault;
            }
            return val; //返回值
        }

        public int GetInt(string key)  //用传递过来的key，去字典找对应值
        {
            int val;
            if (this.dic.Keys.Contains(key))
            {
                // Convert.ToInt32 rounds a stored double to even, so 2.5 gives 2, and it throws on
                // non-numeric text.
                val = Convert.ToInt32(dic[key]); //去字典中找索引为key的值，返回，并转换为整数类型
            }
            else
            {
                val = 0;
            }
            return val; //返回
        }

        public Single GetFloat(string key)//用传递过来的key，去字典找对应值
        {
            Single val;
            if (this.dic.Keys.Contains(key))
            {
                // A numeric value is first rounded to three decimals by the f3 format, so 1.23456
                // becomes "1.235" and then 1.235f. A string value is not IFormattable, so it
                // passes through the format unchanged.
                val = (Single)Convert.ToDouble(string.Format("{0:f3}", dic[key])); 
                
                  //去字典中找索引为key的值，返回，并转换为Float类型
            }
            else
            {
                val = 0;
            }
            return val; //返回
        }

        public DateTime GetTime(string key)  //用传递过来的key，去字典索引，找对应值
        {
            DateTime val;
            if (this.dic.Keys.Contains(key))
            {
                val = Convert.ToDateTime(dic[key]); //去字典中找索引为key的值，返回，并转换为时间类型
            }
            else
            {
                val = Convert.ToDateTime("2000-01-01 00:00:00");
            }
            return val; //返回
        }
    }
}
