/*
 * Holds the fields of a payment order and of the payment service's reply, laid out as public
 * fields so JsonUtility can serialize them. Each class's toString reads all its public fields
 * through reflection into a Hashtable and passes it to XPayHelper.createParams. That call gives a
 * key-sorted "name=value&..." string, which XPayHelper.Pay hashes for the order signature.
 */
using System;
using System.Reflection;
using System.Collections;

namespace GameWorld
{
    [Serializable]
    public class OrderModel
    {
        public string cporderid;
        public string ip;
        public int merchantID;
        public string notifyurl;
        public int paytype;
        public double price;
        public string returnurl;
        public string waresname;
        
        /// <summary>
        /// Field names are unique, so Hashtable.Add cannot hit a duplicate key. A null field is
        /// added as a null value and left out by createParams.
        /// </summary>
        public string toString()
        {
            Hashtable table = new Hashtable();
            foreach (FieldInfo info in this.GetType().GetFields())
            {
                table.Add(info.Name, info.GetValue(this));
            }

            return XPayHelper.createParams(table);
        }
    }

    [Serializable]
    public class OrderReturnModel
    {
        public string sign;
        public string resultCode;
        public OrderReturnInfoModel info;
        public string msg;
        public string signtype;

        /// <summary>
        /// The nested info field is included as an object value, so its text comes from that
        /// object's ToString, not from its own toString.
        /// </summary>
        public string toString()
        {
            Hashtable table = new Hashtable();
            foreach (FieldInfo info in this.GetType().GetFields())
            {
                table.Add(info.Name, info.GetValue(this));
            }

            return XPayHelper.createParams(table);
        }
    }

    [Serializable]
    public class OrderReturnInfoModel
    {
        public string payurl;
        public string nonceStr;

        public string toString()
        {
            Hashtable table = new Hashtable();
            foreach (FieldInfo info in this.GetType().GetFields())
            {
                table.Add(info.Name, info.GetValue(this));
            }

            return XPayHelper.createParams(table);
        }
    }


}
