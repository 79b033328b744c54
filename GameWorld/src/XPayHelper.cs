/*
 * Creates payment orders: Pay builds an OrderModel, signs it and posts it to the payment URL, then
 * returns the parsed reply or null through a callback. The signature is an MD5 hex digest of the
 * order's key-sorted parameter string (from createParams via OrderModel.toString) with a fixed key
 * appended.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace GameWorld
{
    public static class XPayHelper
    {
        /// <summary>
        /// Read from the app arguments on every access, so a changed "PayUrl" argument takes effect
        /// on the next payment.
        /// </summary>
        private static string ORDER_URL { get { return CoreFoundation.App.GetAppArg("PayUrl"); } }

        /// <summary>
        /// A coroutine: it must be run with StartCoroutine, and the callback fires after the
        /// request completes. The JSON body and the signature come from the same OrderModel, so the
        /// server can recompute the hash from the fields it receives.
        /// </summary>
        public static IEnumerator Pay(string name, string orderId, double price, int paytype, string notifyurl, string returnurl, Action<OrderReturnModel> callback)
        {
            OrderModel order = new OrderModel();
            order.merchantID = 0;
            order.waresname = name;
            order.price = price;
            order.cporderid = orderId;
            order.paytype = paytype;
            order.notifyurl = notifyurl;
            order.returnurl = returnurl;
            order.ip = Network.player.ipAddress;

            string jsonStr = JsonUtility.ToJson(order);
            string signStr = GetMD5(order.toString());

            WWWForm form = new WWWForm();
            form.AddField("transdata", jsonStr);
            form.AddField("sign", signStr);
            form.AddField("signtype", "MD5");

            WWW www = new WWW(ORDER_URL, form);
            yield return www;
            // Any transport error gives callback(null). Otherwise the body is parsed with
            // JsonUtility, so missing fields keep their default values.
            if (!string.IsNullOrEmpty(www.error))
            {
                callback(null);
            }
            else
            {
                OrderReturnModel orm = JsonUtility.FromJson<OrderReturnModel>(www.text);
                callback(orm);
            }
        }

        /// <summary>
        /// Sorts the keys and joins "key=value" pairs with '&amp;', leaving out null values and
        /// empty strings. Doubles are rounded to two places, so price 12.5 gives "price=12.50";
        /// ints such as merchantID 0 still appear as "merchantID=0". The trailing '&amp;' is cut
        /// off. With no pairs the builder is empty and Substring(0, -1) throws.
        /// </summary>
        public static string createParams(Hashtable myparams)
        {
            StringBuilder sb = new StringBuilder();
            ArrayList akeys = new ArrayList(myparams.Keys);
            akeys.Sort();
            
            for(int i=0;i<akeys.Count;i++)
            {
                string k = akeys[i].ToString();
                object v = myparams[k];
                if (v != null && v.GetType().Equals(typeof(double)))
                {
                    sb.Append(k).Append("=").Append(Math.Round(double.Parse(v.ToString()), 2).ToString("f2")).Append("&");
                }
                else if (v != null && !v.Equals(""))
                {
                    sb.Append(k).Append("=").Append(v.ToString()).Append("&");
                }
            }
            return sb.ToString().Substring(0, sb.Length-1);
        }

        /// <summary>
        /// Appends "&amp;key=" and a fixed key, hashes the UTF-8 bytes with MD5, and writes each of
        /// the 16 bytes as two lowercase hex digits, giving a 32-character string. Bytes below 16
        /// get a leading zero so every byte is two digits wide.
        /// </summary>
        private static string GetMD5(string myString)
        {
            myString += "&key=YOUR_SIGN_KEY";
            byte[] btr = Encoding.UTF8.GetBytes(myString);
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] sor = md5.ComputeHash(btr);
                string result = "";
                foreach (byte b in sor)
                {
                    if(b < 16)
                        result += "0" + b.ToString("x");
                    else
                        result += b.ToString("x");
                }
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
