namespace BugBye
{
	using System;
	using System.Security.Cryptography;
	using System.IO;
	using System.Text;

	public class TCipher
	{
		private byte[] mbytKey = new byte[8]; 
		private byte[] mbytIV = new byte[8];
    
		public TCipher(string AKey)
		{
			byte[]  arrKey;
			int     it;
	
			arrKey = System.Text.Encoding.UTF8.GetBytes(AKey);
			ASCIIEncoding daEncoding = new ASCIIEncoding();
			daEncoding.GetBytes(AKey, 0, AKey.Length, arrKey, 0);
      
			SHA1CryptoServiceProvider daSHA1CryptoService = new SHA1CryptoServiceProvider();
			byte[]  arrHash = daSHA1CryptoService.ComputeHash(arrKey);
      
			for(it=0;it<8;it++) mbytKey[it] = arrHash[it];

			for(it=8;it<16;it++) mbytIV[it-8] = arrHash[it];    
  		}
    
		public string EncryptData(string AData)
		{
			string    stRet;
			string    stInput = string.Format("{0,5:00000}", AData.Length) + AData;
			byte[]    arrData;

			arrData = System.Text.Encoding.UTF8.GetBytes(stInput);
			var daEncoding = new ASCIIEncoding();
			daEncoding.GetBytes(stInput, 0, stInput.Length, arrData, 0);

			var daDes = new DESCryptoServiceProvider();
			ICryptoTransform daICryptoTransform = daDes.CreateEncryptor(mbytKey, mbytIV);

			var daStmIn = new MemoryStream(arrData);
			var daCryptoStreamEncr = new CryptoStream(daStmIn, daICryptoTransform, CryptoStreamMode.Read);
      
			var daStmDataEncr = new MemoryStream();
			int    itBytesRead;
			byte[] arrBuff = new byte[1024]; // 1 Kbytes: size of buffer is arbitrary.  

			do 
			{
				itBytesRead = daCryptoStreamEncr.Read(arrBuff, 0, 1024);
	
				if(itBytesRead !=0)
					daStmDataEncr.Write(arrBuff,0,itBytesRead);

			} while(itBytesRead > 0);

			if (daStmDataEncr.Length == 0) 
			{
				stRet = "";
			}
			else 
			{
				stRet = Convert.ToBase64String(daStmDataEncr.GetBuffer(), 0, Convert.ToInt32(daStmDataEncr.Length));
			}
			
			return stRet;
		}
    
		public string DecryptData(object AData)
		{
			string stRet;
			string stInput = "";

			if (Convert.IsDBNull(AData) || AData.ToString() == "") 
			{
				stRet = "";
				return stRet;
			}
			else
				stInput = AData.ToString();

			var daDes = new DESCryptoServiceProvider();
			var daICryptoTransform = daDes.CreateDecryptor(mbytKey, mbytIV);
			var daStmDataDecr = new MemoryStream();
			var daCryptoStreamDecr = new CryptoStream(daStmDataDecr, daICryptoTransform, CryptoStreamMode.Write);
			char[] arrStr = stInput.ToCharArray(0, stInput.Length);
			byte[] arrIn = new byte[stInput.Length];
			arrIn = Convert.FromBase64CharArray(arrStr, 0, stInput.Length);
      
			long lngPos = 0;
			long lngStep; // current step

			var lngLenIn = stInput.Length;

			while (lngLenIn >= lngPos) 
			{
				lngStep = Convert.ToInt64((float)arrIn.Length / (float)daDes.BlockSize * daDes.BlockSize);
				daCryptoStreamDecr.Write(arrIn, 0, arrIn.Length);
				lngPos += lngStep;
			}

			ASCIIEncoding daEncoding = new ASCIIEncoding();
			stRet = daEncoding.GetString(daStmDataDecr.GetBuffer(), 0, Convert.ToInt32(daStmDataDecr.Length));
			int itLen = Convert.ToInt32(stRet.Substring(0,5));
			stRet =  stRet.Substring(5, itLen);

			return stRet;
		}
	}
}
