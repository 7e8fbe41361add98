/*
 * Carries an in-app purchase and converts it to and from a request string of the form
 * tran=..&prod=..&recp=..&clid=..&clpm=.., optionally hex-encoded. ReceiptData only holds receipt
 * fields as strings. FromUrlRequestParam reverses ToUrlRequestParam when both calls use the same
 * encode flag.
 */
using System;
using System.Linq;
using System.Text;

namespace mmo
{
    public class ReceiptData
    {
        public string original_purchase_date_pst;
        public string unique_identifier;
        public string original_transaction_id;
        public string bvrs;
        public string app_item_id;
	    public string transaction_id;
        public string quantity;
        public string unique_vendor_identifier;
        public string product_id;
	    public string item_id;
        public string version_external_identifier;
        public string bid;
        public string purchase_date_ms;
        public string purchase_date;
        public string original_purchase_date;
        public string purchase_date_pst;
        public string original_purchase_date_ms;
    };

    public class IapPurchaseInfo
    {
        public string transactionId;
        public string productId;
        public string clientId="";
        public string clientParam = "";
        public string receipt;
        public string clientAddr;
        public ReceiptData receiptData;
        public string ToUrlRequestParam(bool encode)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("tran=");
            sb.Append(transactionId);
            sb.Append("&prod=");
            sb.Append(productId);
            sb.Append("&recp=");
            sb.Append(receipt);
            sb.Append("&clid=");
            sb.Append(clientId);
            sb.Append("&clpm=");
            sb.Append(clientParam);
            // Each UTF-8 byte becomes two lowercase hex digits, so "tr" becomes "7472" and byte
            // 0x0A becomes "0a" after padding; the result has twice the byte count.
            if (encode)
            {
		        byte[] bs = Encoding.UTF8.GetBytes(sb.ToString());
		        sb = new StringBuilder();
		        for (int i = 0; i< bs.Length; i++)
		        {
			        sb.Append(Convert.ToString((byte)bs[i],16).PadLeft(2, '0'));
		        }
            }   
            return sb.ToString();
        }
        public bool FromUrlRequestParam(string param,bool encode)
        {
            try
            {
                if (encode)
                {
		            string req = param;
                    // Pairs of hex digits are read back into bytes; an odd trailing digit is
                    // dropped, and a non-hex pair throws, which makes the method return false.
                    byte[] reqbytes = new byte[req.Length / 2]; 
		            for (int i = 0; i < req.Length/2; i++)
		            {
                        reqbytes[i] = Convert.ToByte(req.Substring(2 * i, 2), 16);
		            }
		            req = Encoding.UTF8.GetString(reqbytes);
                    param = req;
                }

                string[] ss = param.Split(new char[]{'&'});
                foreach (string s in ss)
                {
                    // The first four characters name the field, and the value starts at index 5,
                    // past the "=", so "prod=gem1" sets productId to "gem1". A segment shorter
                    // than five characters, as from an empty param, throws, and the method returns
                    // false with earlier fields already set.
                    string w = s.Substring(0, 4);
                    string c = s.Substring(5);
                    // Unknown names are ignored, and fields whose names are absent keep their
                    // values.
                    if (w == "tran")
                        transactionId = c;
                    else if (w == "prod")
                        productId = c;
                    else if (w == "recp")
                        receipt = c;
                    else if (w == "clid")
                        clientId = c;
                    else if (w == "clpm")
                        clientParam = c;
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("FromUrlRequestParam exception:"+e.Message);
            }
            return false;
        }
    }
};
