/*
 * Wraps a PKCS#11 token library behind static methods for picking slots, PIN login, RSA signing,
 * CMS enveloping and decryption, adding PKCS#7 signers, managing certificates and keys, and
 * reading smart-card ATRs. Every method shares one set of static library objects: a manager that
 * loads the driver and lists slots, one token bound to a slot, a function object bound to that
 * token, and reusable CMS envelope and signed-data objects. A usual sequence is to load the driver
 * (LoadP11, chooseSlot or ServiceInitSlot), bind the token (InitToken or ServiceInitSlot), log in
 * (Login or ServiceLogin), run the operation, and then call Final to release everything.
 * Operations that need a certificate go through _GetCertInfoListInToken, which filters the token's
 * certificates by usage and drops CA certificates. One certificate is then picked automatically,
 * by index or through a dialog. Because the state is static, every caller in the process works
 * against whichever slot was bound last.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORLEMEXLib;
using JalmeRo.common;
using JalmeRo.model;
using JalmeRo.view;
using System.Security.Cryptography.X509Certificates;

namespace JalmeRo.helper
{
	class InternalHelper
	{
		//設定共用對象
		private static AtxTokenMgn _aresTokenMgn = new AtxTokenMgn();
		/// <summary>
		/// The single token object reused for every slot. Each Init or Init2 call rebinds it, so a
		/// slot scan leaves it on the last slot probed until it is bound again.
		/// </summary>
		private static AtxToken _aresToken = new AtxToken();
		/// <summary>
		/// All certificate, key and signing calls go through this object. It only sees the token
		/// passed to its last Init, so InitToken or ServiceInitSlot must run before any search,
		/// signature or import.
		/// </summary>
		private static AtxTokenFuncs _aresTokenFuncs = new AtxTokenFuncs();
		/// <summary>
		/// Shared envelope object. Every encode and decode path calls Final in a finally block, so
		/// certificates added by one call do not carry into the next.
		/// </summary>
		private static AtxCmsEnvelopedData _cmsEnv = new AtxCmsEnvelopedData();
		/// <summary>
		/// Shared signed-data object. It is used both to extract the content of an existing PKCS#7
		/// and to add a further signer to one.
		/// </summary>
		private static AtxCmsSignedData _cmsSig = new AtxCmsSignedData();
		/// <summary>
		/// Algorithm identifier written to the function object before every RSA signature and used
		/// as the digest algorithm when adding a signer. RSASignAlg at the end of the class
		/// replaces it for all later calls.
		/// </summary>
		private static int _RSASignAlg = 203;
		//加密卡共用函數

		#region LoadP11 進入自動取牌流程
		/// <summary>
		/// 進入自動取牌流程
		/// 警告：使用完畢後一定要呼叫Final , 後面如有安控需求 ,服務機制會暫時停用物件
		/// </summary>
		public static void LoadP11(string p11Driver)
		{
			// Only loads the driver into the manager; no slot or token is bound here. Binding
			// still has to follow, and Final(true) later releases the library.
			_aresTokenMgn.Init(p11Driver);
		}
		#endregion

		#region ServiceInitSlot 服務使用初始化加密卡
		/// <summary>
		/// 服務使用初始化加密卡
		/// </summary>
		public static void ServiceInitSlot(string p11Driver, int tokenSlot )
		{
			// Loads the driver, then probes every reported slot by trying to bind the token to it.
			// A slot whose Init2 throws is skipped, so only tokens that answer are counted.
			_aresTokenMgn.Init(p11Driver);
			int slotsCnt = _aresTokenMgn.GetSlotsCnt();


			object[] slots = _aresTokenMgn.GetSlots();
			try
			{
				int iSlot = 0;
				if (slotsCnt == 0)
				{
					//沒有任何晶片卡
					throw new BrameroException(MessageResource.ERROR_NO_SLOT);
				}
				else if (slotsCnt > 0)
				{

					int iCount = 0;
					for (int i = 0; i < slots.Length; i++)
					{
						try
						{
							_aresToken.Init2(_aresTokenMgn.hlib, (int)slots[i]);
						}
						catch (Exception ex)
						{
							continue;
						}
						// After the loop iSlot holds the last slot that bound successfully. That
						// is the slot used when exactly one token answered.
						iSlot = (int)slots[i];
						iCount++;
					}

					if (iCount == 0)
					{
						throw new BrameroException(MessageResource.ERROR_NO_SLOT);
					}
					else if (iCount > 1)
					{
						if (tokenSlot.Equals(-1))
						{
							throw new BrameroException(MessageResource.ERROR_MULTI_SLOT);
						}
						else
						{
							// With several usable tokens, tokenSlot is taken as a position in the
							// slots array, not as a slot id; -1 means the caller made no choice.
							// Example: slots {2, 5}, both usable, with tokenSlot 1 gives slot 5.
							iSlot = (int)slots[tokenSlot];
						}
					}
				}

				//init Token
				_aresToken.Init2(_aresTokenMgn.hlib,iSlot);

				//init TokenFunc
				_aresTokenFuncs.Init(_aresToken);
			}
			catch (Exception e)
			{
				// On any failure the library is freed and the manager finalized before the
				// exception is rethrown, so a retry has to start again from loading the driver.
				_aresTokenMgn.FreeLibrary();
				_aresTokenMgn.Final();
				throw e;
			}
		}
		#endregion

		#region ServiceLogin 服務使用登入
		/// <summary>
		/// 服務使用登入
		/// </summary>
		public static void ServiceLogin(string pincode)
		{
			try
			{
				_aresToken.Login(pincode);
			}
			catch (Exception e)
			{
				// Login failures are recognised by searching the library's message text for status
				// codes, each mapped to its own resource message. Any other message becomes the
				// generic PIN failure.
				if (e.Message.IndexOf("000000A0") > 0)
				{
					throw new BrameroException(MessageResource.ERROR_PINCODE);
				}
				else if (e.Message.IndexOf("000000A2") > 0)
				{
					throw new BrameroException(MessageResource.ERROR_PINCODE_LENGTH);
				}
				else if (e.Message.IndexOf("000000A4") > 0)
				{
					throw new BrameroException(MessageResource.ERROR_PINCODE_LOCKED);
				}
				else if (e.Message.IndexOf("00000100") > 0)
				{
					throw new BrameroException(MessageResource.ERROR_PINCODE_LOGINED);
				}
				else
				{
					throw new BrameroException(MessageResource.ERROR_PINCODE_FAIL);
				}

			}
		}
		#endregion

		#region ServiceSignData 服務使用簽章
		/// <summary>
		/// 服務使用簽章
		/// </summary>
		public static object[] ServiceSignData(object data, int tokenHandle, ref object[] binCert)
		{

			//讀取卡片內憑證
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_SIGN, true, true);

			// The candidates are signing certificates with CA certificates removed and their
			// content loaded.
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			//決定憑證
			int idx = 0;
			if (lstCert.Count > 1)
			{
				// tokenHandle is an index into this filtered list and is read only when more than
				// one certificate remains; with a single certificate it is ignored.
				if (tokenHandle.Equals(-1))
				{
					//多張憑證，必須指定HANDLE
					throw new BrameroException(MessageResource.ERROR_MULTI_HANDLE);
				}
				else
				{
					idx = tokenHandle;
				}
			}

			object certId = lstCert[idx].CertId;
			// binCert hands the chosen certificate's bytes back, so the caller holds the
			// certificate that matches the returned signature.
			binCert = lstCert[idx].Content;
			_aresTokenFuncs.RSASignAlg = _RSASignAlg;
			// Returns the library's raw object array, whereas SignData converts the signature to
			// bytes.
			return (object[])_aresTokenFuncs.MakeRSASignature("", certId, data);
		}
		#endregion

		#region ExtractP7Content 取出P7內內原文
		/// <summary>
		/// 取出P7內內原文
		/// </summary>
		public static object ExtractP7Content(string p7, int p7Format)
		{
			// p7Format is passed as its decimal string to choose how the P7 text is decoded into a
			// byte object array.
			object[] p7Object = BrameroUtility.ObjectSwitchToObjectArrayByDataFormat(p7Format.ToString(), p7);
			return _cmsSig.ExtractContent(p7Object);
		}
		#endregion

		#region AddP7Signer 增加P7簽章
		/// <summary>
		/// 增加P7簽章
		/// </summary>
		public static object[] AddP7Signer(string oldP7, int oldP7Format, object[] binSignature, object[] binCert)
		{
			// The digest algorithm is set before InitAddSigner. InitAddSigner, AddSigner and
			// FinalAddSigner must then run in this order on the shared object to produce the
			// merged P7 that carries the extra signer.
			_cmsSig.DigestAlg = _RSASignAlg;
			object[] oldP7Object = BrameroUtility.ObjectSwitchToObjectArrayByDataFormat(oldP7Format.ToString(), oldP7);
			_cmsSig.InitAddSigner(oldP7Object);
			_cmsSig.AddSigner(binSignature, binCert);
			return (object[])_cmsSig.FinalAddSigner();
		}
		#endregion

		#region ServiceEncodeByToken 服務使用加密
		/// <summary>
		/// 服務使用加密
		/// </summary>
		public static byte[] ServiceEncodeByToken(string data, int tokenHandle, ref object[] binCert)
		{
			// Same selection as ServiceSignData, but over encryption certificates. With exactly
			// one certificate, tokenHandle is ignored.
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_ENCRYPT, true, true);
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}
			else if (lstCert.Count == 1)
			{
				//僅剩一張憑證
				binCert = lstCert[0].Content;
			}
			else
			{
				//chose 1 cert
				if (tokenHandle.Equals(-1))
				{
					//多張憑證，必須指定HANDLE
					throw new Exception(MessageResource.ERROR_MULTI_HANDLE);
				}
				else
				{
					binCert = lstCert[tokenHandle].Content;
				}
			}

			// The envelope is built for the chosen certificate, and Final runs whether or not
			// Encode succeeds.
			_cmsEnv.InitEncode(data, binCert);
			try
			{
				object envelope = _cmsEnv.Encode();
				return BrameroUtility.ObjectToByte((object[])envelope);
			}
			finally
			{
				_cmsEnv.Final();
			}

		}
		#endregion

		//加密卡共用函數

		#region ServiceGetSlotInfo 取回SLOT資訊
		/// <summary>
		/// 取回SLOT資訊
		/// </summary>
		/// <param name="p11Driver">PKCS#11 Driver 絕對路徑</param>
		/// <returns>有幾個Slot有卡，string陣列中就有幾個元素。每個元素是逗點分隔的憑證 </returns>
		public static string[] ServiceGetSlotInfo(string p11Driver)
		{
			// Checks that a card is inserted by reading card ATRs before loading the driver; a
			// null result means no card.
			object[] cards = BrameroUtility.GetCardsATR();

			//檢查是否有插卡
			if (cards == null)
			{
				throw new BrameroException(MessageResource.ERROR_NO_IC_CARD);
			}
			_aresTokenMgn.Init(p11Driver);
			int slotsCnt = _aresTokenMgn.GetSlotsCnt();


			object[] slots = _aresTokenMgn.GetSlots();
			try
			{
				//沒有任何晶片卡
				if (slotsCnt == 0)
				{
					throw new BrameroException(MessageResource.ERROR_NO_SLOT);
				}
				//讀取所有插卡的憑證
				string[] slotInfos = new string[slots.Length];
				// The result has one entry per reported slot. A slot that fails to bind stays null
				// in the array rather than being removed.
				for (int i = 0; i < slots.Length; i++)
				{
					////將目前掃描到的SLOT的憑證讀出來，加入結構中
					try
					{
						_aresToken.Init2(_aresTokenMgn.hlib, (int)slots[i]);
					}
					catch (Exception ex)
					{
						continue;
					}
					_aresTokenFuncs.Init(_aresToken);
					try
					{
						string slotCerts = "";
						// Passing "0" with false reads every certificate on the slot, CA
						// certificates included.
						object[] certBytes = GetCertFromToken("0", false);
						// Certificates are Base64-encoded and joined with commas. For A, B and C
						// the loop adds "A," and "B," and the last certificate is appended without
						// a comma, giving "A,B,C". An empty array gives "".
						for (int j = 0; j < certBytes.Length - 1; j++)
						{
							slotCerts += BrameroUtility.ByteArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_B64, (byte[])certBytes[j]) + ",";
						}
						if (certBytes.Length > 0)
						{
							slotCerts += BrameroUtility.ByteArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_B64, (byte[])certBytes[(certBytes.Length - 1)]);
						}
						slotInfos[i] = slotCerts;
					}
					finally
					{
						// The function and token objects are finalized for each slot, so the next
						// slot starts from a fresh binding.
						_aresTokenFuncs.Final();
						_aresToken.Final();
					}
				}
				return slotInfos;
			}
			finally
			{
				// The library is released however the scan ends, so any later operation must load
				// the driver again.
				_aresTokenMgn.FreeLibrary();
				_aresTokenMgn.Final();
			}




		}
		#endregion

		#region chooseSlot 決定使用的SLOT
		/// <summary>
		/// 決定使用的SLOT
		/// </summary>
		public static int chooseSlot(string p11Driver)
		{
			// An empty driver path is reported as user cancellation, the same as cancelling the
			// slot dialog.
			if (string.IsNullOrEmpty(p11Driver))
			{
				throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
			}
			int slot = _chooseSlot(p11Driver);
			// A returned slot value of -1 is also reported as cancellation.
			if (slot == -1)
			{
				throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
			}
			return slot;
		}
		#endregion

		#region InitToken 初始化Token(智慧卡)
		/// <summary>
		/// 初始化Token(智慧卡)
		/// </summary>
		public static void InitToken(int slotID)
		{
			//先做init token
			_aresToken.Init(slotID);
			// Binds the function object to the newly initialized token; every later certificate or
			// key call depends on this binding.
			_aresTokenFuncs.Init(_aresToken);

		}
		#endregion

		#region Login 登入加密卡
		/// <summary>
		/// 登入加密卡
		/// </summary>
		public static void Login(string pincode = "")
		{


			BrameroPincode bramero_keypin = new BrameroPincode();
			try
			{
				// GetPinCode receives the PIN passed in, which may be empty, and its result is
				// what gets sent to the card.
				pincode = bramero_keypin.GetPinCode(pincode);
				try
				{
					_aresToken.Login(pincode);
				}
				catch (Exception e)
				{
					string errorMsg = e.Message;
					//0000100 & 秘密金鑰記憶體錯誤 之前登入過關係 因此我要判斷是由於登入過發生的 才可以跳過
					if (errorMsg.IndexOf("0000100")>0)
					{
						//不持續拋錯 將密碼送到工具區段,在其他區域抓取過去不用再輸入 ,因此之後不用再輸入密碼
						
					}
					else
					{
						//其他型態錯誤 需再拋出
						throw e;
					}
					
				}
				// The PIN is stored only after a successful login or an already-logged-in session.
				bramero_keypin.renewPassword(pincode);
			}
			catch (Exception e)
			{
				//有發生錯誤的密碼將搜尋紀錄刪除 留著也沒義意
				bramero_keypin.keepPassword(0);
				throw e;
			}


		}
		#endregion

		#region Logout 登出加密卡
		/// <summary>
		/// 登出加密卡
		/// </summary>
		public static void Logout()
		{
			_aresToken.Logout();
		}
		#endregion

		#region SignData 簽章
		/// <summary>
		/// 簽章
		/// </summary>
		public static byte[] SignData(object data, ref object[] binCert)
		{

			//讀取卡片內憑證
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_SIGN, true, true);



			// The same selection is used by SignDigest, SignFile and AddP7SignedData. A single
			// non-CA signing certificate is used silently; otherwise a modal CertSelector lets the
			// user pick, and cancelling aborts the operation.
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			//決定憑證
			object certId = null;
			if (lstCert.Count.Equals(1))
			{
				//只有1張憑證
				certId = lstCert[0].CertId;
				binCert = lstCert[0].Content;
			}
			else
			{
				//讓使用者選擇
				CertSelector certSelector;
				certSelector = new CertSelector(lstCert);
				// ShowDialog blocks until the selector closes; IsCancel then tells a closed dialog
				// apart from a choice.
				certSelector.TopLevel = true;
				certSelector.ShowDialog();

				if (certSelector.IsCancel)
				{
					throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
				}
				else
				{
					certId = certSelector.GetSelectedCertInfo().CertId;
					binCert = certSelector.GetSelectedCertInfo().Content;
				}
			}

			_aresTokenFuncs.RSASignAlg = _RSASignAlg;
			object[] signature = (object[])_aresTokenFuncs.MakeRSASignature("", certId, data);
			return BrameroUtility.ObjectToByte(signature);
		}
		#endregion

		#region SignDigest 傳送hash值進行簽章
		/// <summary>
		/// Signs a hash the caller has already computed instead of the data itself. The certificate
		/// is chosen as in SignData, then the matching private key is found by the certificate id.
		/// </summary>
		public static byte[] SignDigest(byte[] data, ref object[] binCert)
		{
			//讀取卡片內憑證
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_SIGN, true, true);
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			//決定憑證
			object certId = null;
			if (lstCert.Count.Equals(1))
			{
				//只有1張憑證
				certId = lstCert[0].CertId;
				binCert = lstCert[0].Content;
			}
			else
			{
				//讓使用者選擇
				CertSelector certSelector;
				certSelector = new CertSelector(lstCert);
				certSelector.TopLevel = true;
				certSelector.ShowDialog();
				if (certSelector.IsCancel)
				{
					throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
				}
				else
				{
					certId = certSelector.GetSelectedCertInfo().CertId;
					binCert = certSelector.GetSelectedCertInfo().Content;
				}
			}

			//簽章
			object[] privateKeys = _aresTokenFuncs.FindRSAPrivateKeyObjs("", certId);
			// A private key matches when it has the same id as the chosen certificate. If several
			// match, the first one is used for the PKCS signature.
			if (privateKeys.Length == 0)
			{
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}
			_aresTokenFuncs.RSASignAlg = _RSASignAlg;
			object[] signature = (object[])_aresTokenFuncs.RSAPKCSSign((int)(privateKeys[0]), data);
			return BrameroUtility.ObjectToByte(signature);
		}
		#endregion

		#region SignFile 檔案簽章
		/// <summary>
		/// Signs a file's contents by path. Unlike the data variants it hands back no certificate,
		/// so only the id of the chosen certificate is kept.
		/// </summary>
		public static byte[] SignFile(string filePath)
		{
			//讀取卡片內憑證
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_SIGN, true, true);
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			//決定憑證
			object certId = null;
			if (lstCert.Count.Equals(1))
			{
				//只有1張憑證
				certId = lstCert[0].CertId;
			}
			else
			{
				//讓使用者選擇
				CertSelector certSelector;
				certSelector = new CertSelector(lstCert);
				certSelector.TopLevel = true;
				certSelector.ShowDialog();
				if (certSelector.IsCancel)
				{
					throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
				}
				else
				{
					certId = certSelector.GetSelectedCertInfo().CertId;
				}
			}

			//簽章
			_aresTokenFuncs.RSASignAlg = _RSASignAlg;
			object[] signature = (object[])_aresTokenFuncs.MakeFileRSASignature("", certId, filePath);
			return BrameroUtility.ObjectToByte(signature);
		}
		#endregion

		#region Final 函數釋放資源
		/// <summary>
		/// 函數釋放資源
		/// </summary>
		public static void Final(bool isIncludeFreeLib)
		{
			// Releases in reverse order of binding: function object, token, optionally the driver
			// library, then the manager. Passing false leaves the library loaded.
			_aresTokenFuncs.Final();
			_aresToken.Final();
			if (isIncludeFreeLib)
			{
				_aresTokenMgn.FreeLibrary();
			}
			_aresTokenMgn.Final();
		}
		#endregion
		/// <summary>
		/// Builds CertInfo entries for the bound token. keyUsage chooses one of three handle
		/// searches, and any value other than sign or encrypt searches all certificates. Each
		/// certificate is exported, copied into a byte array so X509Certificate2 can parse it, and
		/// has its extensions decoded to detect CA certificates. CA certificates are skipped when
		/// isExcludeCA is set, and Content is filled only when isGetCertContent is true.
		/// </summary>
		private static List<CertInfo> _GetCertInfoListInToken(int keyUsage, bool isExcludeCA, bool isGetCertContent)
		{

			List<CertInfo> lstCert = new List<CertInfo>();

			object[] certHandles = null;


			switch (keyUsage)
			{
				//簽章憑證用
				case CertInfo.KEY_USAGE_SIGN:
					certHandles = (object[])_aresTokenFuncs.FindSignCertificateObjs("", "");
					break;
				//加解密憑證用
				case CertInfo.KEY_USAGE_ENCRYPT:
					certHandles = (object[])_aresTokenFuncs.FindDecCertificateObjs("", "");
					break;
				//全部憑證都找
				default:
					certHandles = (object[])_aresTokenFuncs.FindCertificateObjs("", "");
					break;
			}


	
           
	    

			// Each handle is unboxed as an int inside the foreach.
			foreach (int i in certHandles)
			{
				
				object[] certContent = (object[])_aresTokenFuncs.ExportCertificate(i);
				object idString = _aresTokenFuncs.GetCertificateID(i);
				byte[] binCert = new byte[certContent.Length];
				int k = 0;
				foreach (object certByte in certContent)
				{
					// Each element is an object boxing one byte; the cast unboxes it into the
					// array that X509Certificate2 reads.
					binCert[k++] = (byte)certByte;
				}

				X509Certificate2 cert = new X509Certificate2(binCert);

				X509CertHelper certHelper = new X509CertHelper();
				certHelper.DecodeExtension(cert);

				//"明確指出排除CA憑證，且本憑證是CA憑證"
				if (isExcludeCA && certHelper.IsCaCert)
				{
					continue;
				}
				CertInfo certInfo = new CertInfo();
				certInfo.CertId = idString;
				certInfo.Subject = cert.Subject;
				certInfo.KeyUsage = certHelper.KeyUsage;
				if (isGetCertContent)
				{
					// Content keeps the library's object-array form, which the envelope and signer
					// calls take directly.
					certInfo.Content = certContent;
				}
				lstCert.Add(certInfo);

			}
			return lstCert;
		}

		/// <summary>
		/// Loads the driver and picks a slot. With one reported slot it is returned without
		/// probing. With several, every slot is probed, failing slots are skipped, and the
		/// certificates of each remaining slot are listed so SlotSelector can show them. A single
		/// usable slot is returned directly, and none raises the no-slot error.
		/// </summary>
		private static int _chooseSlot(string p11Driver)
		{
			_aresTokenMgn.Init(p11Driver);
			//有幾個SLOT
			int slotsCnt = _aresTokenMgn.GetSlotsCnt();



			if (slotsCnt.Equals(0))
			{
				//沒有任何晶片卡
				throw new BrameroException(MessageResource.ERROR_NO_SLOT);
			}
			else if (slotsCnt.Equals(1))
			{
				//只有1個晶片卡
				return _aresTokenMgn.GetSlot(0);

			}
			else if (slotsCnt > 1)
			{
				//有多個SLOT被偵測到 

				//先把每個SLOT的憑證存起來
				List<SlotInfo> lstSlot = new List<SlotInfo>();

				object[] slots = _aresTokenMgn.GetSlots();
				foreach (int i in slots)
				{
					//將目前掃描到的SLOT的憑證讀出來，加入結構中
					try
					{
						_aresToken.Init2(_aresTokenMgn.hlib , i);
					}
					catch (Exception ex)
					{
						continue;
					}
					_aresTokenFuncs.Init(_aresToken);

					//讀取卡片內憑證
					List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_ALL, true, false);

					//將此SLOT的資料放到表內
					SlotInfo slotInfo = new SlotInfo();
					slotInfo.SlotId = i;
					slotInfo.CertList = lstCert;
					lstSlot.Add(slotInfo);

					//finalize
					_aresTokenFuncs.Final();

				}

				//依結果來判斷
				if (lstSlot.Count == 0)
				{
					throw new BrameroException(MessageResource.ERROR_NO_SLOT);
				}
				if (lstSlot.Count == 1) //只有一個TOKEN
				{
					return lstSlot[0].SlotId;
				}
				else //且有兩個以上的TOKEN裝置 需要進行選擇
				{
					//选择合适的插口资料夹
					SlotSelector slotSelector;
					slotSelector = new SlotSelector(lstSlot);
					slotSelector.TopLevel = true;
					slotSelector.ShowDialog();
					if (slotSelector.IsCancel) //如果什麼都沒有選擇直接關掉表單傳回取消值
					{
						throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
					}
					else
					{  //透过表單選擇出台插口地方
						SlotInfo selectedSlot = slotSelector.GetSelectedSlot();
						return selectedSlot.SlotId;
					}


				}


			}

			// Reached only when the manager reports a negative slot count.
			throw new BrameroException(MessageResource.ERROR_NO_SLOT);



		}

		/// <summary>
		/// CertType is a decimal string parsed with Convert.ToInt32, so non-numeric input throws
		/// FormatException, and values other than the three usage codes give the no-certificate
		/// error. isExcludeRoot decides whether CA certificates are dropped, and each certificate
		/// is returned as a byte array.
		/// </summary>
		public static object[] GetCertFromToken(string CertType, bool isExcludeRoot = true)
		{
			List<CertInfo> lstCert = new List<CertInfo>();
			switch (Convert.ToInt32(CertType))
			{
				case CertInfo.KEY_USAGE_ALL://所有憑證
					lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_ALL, isExcludeRoot, true);
					break;
				case CertInfo.KEY_USAGE_SIGN://簽章憑證
					lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_SIGN, isExcludeRoot, true);
					break;
				case CertInfo.KEY_USAGE_ENCRYPT://加密憑證
					lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_ENCRYPT, isExcludeRoot, true);
					break;
				default:
					throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			object[] retval = new object[lstCert.Count];
			for (int i = 0; i < lstCert.Count; i++)
			{
				retval[i] = BrameroUtility.ObjectToByte(lstCert[i].Content);
			}
			return retval;
		}


		//作金鑰配置需求
		public static string EncodeRSAPublicKey()
		{
			//找公開金鑰
			object[] publicKey = (object[])_aresTokenFuncs.FindRSAPublicKeyObjs("", "");


			//匯出公開金鑰
			object encodeBase64 = _aresTokenFuncs.GetEncodeRSAPubKey((int)(publicKey[0]));
			// Exports the first RSA public key found on the token and returns it as Base64 text.
			return BrameroUtility.BSTR_BinToB64(encodeBase64);

		}

		#region EncodeByToken 加密
		/// <summary>
		/// 加密
		/// </summary>
		public static byte[] EncodeByToken(object dataString)
		{

			//T先讀取卡片內憑證
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_ENCRYPT, true, true);
			// Picks an encryption certificate: one is used directly, several go through
			// CertSelector, and cancelling aborts.
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			//決定憑證
			object[] binCert = null;
			if (lstCert.Count.Equals(1))
			{
				//僅剩一張憑證
				binCert = lstCert[0].Content;
			}
			else
			{
				//讓使用者選擇憑證
				CertSelector certSelector;
				certSelector = new CertSelector(lstCert);
				certSelector.TopLevel = true;
				certSelector.ShowDialog();
				if (certSelector.IsCancel)
				{
					throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
				}
				else
				{
					binCert = certSelector.GetSelectedCertInfo().Content;
				}
			}

			//進行加密
			_cmsEnv.InitEncode(dataString, binCert);
			try
			{
				// Final runs in the finally block, so the selected certificate does not stay on
				// the shared envelope.
				object[] envelope = (object[])_cmsEnv.Encode();
				return BrameroUtility.ObjectToByte(envelope);
			}
			finally
			{
				_cmsEnv.Final();
			}

		}
		#endregion

		#region DecodeByToken 解密
		/// <summary>
		/// 解密
		/// </summary>
		public static object DecodeByToken(byte[] envData)
		{
			// The envelope bytes are boxed back into an object array, and decryption is given the
			// token itself, so the private key is used on the card.
			object[] envObject = BrameroUtility.ByteToObject(envData);
			_cmsEnv.InitDecode(envObject);
			try
			{
				return (object[])_cmsEnv.Decode(_aresToken);
			}
			finally
			{
				_cmsEnv.Final();
			}
		}
		#endregion

		#region DecodeFileByToken 檔案類型解密
		public static void DecodeFileByToken(string inputFile, string outputFile)
		{
			try
			{
				// Decrypts straight from inputFile to outputFile; Final still runs if decoding
				// fails.
				_cmsEnv.DecodeFile(_aresToken, inputFile, outputFile);
			}
			finally
			{
				_cmsEnv.Final();
			}
		}
		#endregion

		#region AddP7SignedData 增加P7簽章
		/// <summary>
		/// Adds a signer to an existing PKCS#7. The embedded content is extracted, signed with the
		/// chosen token certificate, and added as a new signer, so the returned P7 holds the
		/// earlier signers plus this one.
		/// </summary>
		public static byte[] AddP7SignedData(byte[] oldByteP7, ref object[] binCert)
		{
			//讀取卡片內憑證
			List<CertInfo> lstCert = _GetCertInfoListInToken(CertInfo.KEY_USAGE_SIGN, true, true);
			if (lstCert.Count < 1)
			{
				//"沒有憑證可資使用"
				throw new BrameroException(MessageResource.ERROR_NO_CERTIFICATE);
			}

			//決定憑證
			object certId = null;
			if (lstCert.Count.Equals(1))
			{
				//僅剩一張憑證
				certId = lstCert[0].CertId;
				binCert = lstCert[0].Content;
			}
			else
			{
				//讓使用者選擇憑證
				CertSelector certSelector;
				certSelector = new CertSelector(lstCert);
				certSelector.TopLevel = true;
				certSelector.ShowDialog();
				if (certSelector.IsCancel)
				{
					throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
				}
				else
				{
					certId = certSelector.GetSelectedCertInfo().CertId;
					binCert = certSelector.GetSelectedCertInfo().Content;
				}
			}

			//簽章
			_aresTokenFuncs.RSASignAlg = _RSASignAlg;
			object[] oldP7Object = BrameroUtility.ByteToObject(oldByteP7);

			//先抓出原內文
			object content = _cmsSig.ExtractContent(oldP7Object);

			//對原文加簽
			object[] signature = (object[])_aresTokenFuncs.MakeRSASignature("", certId, content);
			//加簽者
			_cmsSig.DigestAlg = _RSASignAlg;
			// InitAddSigner starts from the original P7. AddSigner and FinalAddSigner must follow
			// on the same shared object before anything else uses it.
			_cmsSig.InitAddSigner(oldP7Object);
			_cmsSig.AddSigner(signature, binCert);
			//合併多一個簽章者的P7
			object[] newP7 = (object[])_cmsSig.FinalAddSigner();

			return BrameroUtility.ObjectToByte(newP7);
		}
		#endregion

		#region ImportCert 匯入憑證
		/// <summary>
		/// The id text is converted to multibyte and the certificate decoded from Base64 before
		/// both are written to the token with the label.
		/// </summary>
		public static void ImportCert(string labelString, string idString, string base64Cert)
		{
			//參數轉換
			object[] idByte = (object[])BrameroUtility.WideCharToMultiByte(idString);
			object[] certByte = (object[])BrameroUtility.BSTR_B64ToBin(base64Cert);

			_aresTokenFuncs.ImportCertificate(labelString, idByte, certByte);
		}
		#endregion

		#region GetCertLabelID 取得憑證 Lable和ID
		/// <summary>
		/// Compares the serial number of every certificate on the token with CertSerialNumber.
		/// There is no break, so with several matches the label and id of the last one are
		/// returned; with none, the ref arguments keep the values passed in.
		/// </summary>
		public static void GetCertLabelID(string CertSerialNumber, ref string labelString, ref string idString)
		{
			object[] certHandles = (object[])_aresTokenFuncs.FindCertificateObjs("", "");
			int[] intcertificatehandle = BrameroUtility.ObjectArrayHandleToIntArray(certHandles);



			int intArrayCnt = intcertificatehandle.Length;
			for (int i = 0; i < intArrayCnt; i++)
			{
				object[] certificate = (object[])_aresTokenFuncs.ExportCertificate(intcertificatehandle[i]);
				BrameroCertHelper certHelper = new BrameroCertHelper(certificate);
				string strCertificateSerial = certHelper.getSerialNumber();

				if (strCertificateSerial.Equals(CertSerialNumber))
				{
					labelString = _aresTokenFuncs.GetLabel(intcertificatehandle[i]);
					object result = _aresTokenFuncs.GetKeyID(intcertificatehandle[i]);
					idString = BrameroUtility.MultiByteToWideChar(result);
				}
			}
		}
		#endregion

		#region DelTokenObj 刪除token內某個物件
		/// <summary>
		/// 刪除token內某個物件
		/// </summary>
		/// <param name="whichObj"></param>
		public static void DelTokenObj(string whichObj, string CertSerialNumber)
		{
			// whichObj selects what to delete: "0" everything, "1" certificates, "2" public keys,
			// "3" private keys; other values delete nothing. An empty serial number deletes the
			// selected kinds across the whole token.
			int[] intcertificatehandle = null;
			//直接刪整張卡的資料
			if (string.IsNullOrEmpty(CertSerialNumber))
			{

				//刪除憑證
				if (whichObj.Equals("0") || whichObj.Equals("1"))
				{
					object[] handles = (object[])_aresTokenFuncs.FindCertificateObjs("", "");
					intcertificatehandle = BrameroUtility.ObjectArrayHandleToIntArray(handles);

					int intArrayCnt = intcertificatehandle.Length;
					for (int i = 0; i < intArrayCnt; i++)
					{
						_aresTokenFuncs.DeleteObj(intcertificatehandle[i]);
					}
				}


				//刪除公開金鑰
				if (whichObj.Equals("0") || whichObj.Equals("2"))
				{
					object[] handles = (object[])_aresTokenFuncs.FindRSAPublicKeyObjs("", "");
					intcertificatehandle = BrameroUtility.ObjectArrayHandleToIntArray(handles);

					int intArrayCnt = intcertificatehandle.Length;
					for (int i = 0; i < intArrayCnt; i++)
					{
						_aresTokenFuncs.DeleteObj(intcertificatehandle[i]);
					}
				}

				//刪除私密金鑰
				if (whichObj.Equals("0") || whichObj.Equals("3"))
				{
					object[] handles = (object[])_aresTokenFuncs.FindRSAPrivateKeyObjs("", "");
					intcertificatehandle = BrameroUtility.ObjectArrayHandleToIntArray(handles);

					int intArrayCnt = intcertificatehandle.Length;
					for (int i = 0; i < intArrayCnt; i++)
					{
						_aresTokenFuncs.DeleteObj(intcertificatehandle[i]);
					}
					return;
				}
			}//找電子憑證條件刪除
			else
			{
				// With a serial number, only the matching certificate and its keys are touched.
				object[] handles = (object[])_aresTokenFuncs.FindCertificateObjs("", "");
				intcertificatehandle = BrameroUtility.ObjectArrayHandleToIntArray(handles);

				int intArrayCnt = intcertificatehandle.Length;
				for (int i = 0; i < intArrayCnt; i++)
				{
					object[] result = (object[])_aresTokenFuncs.ExportCertificate(intcertificatehandle[i]);
					BrameroCertHelper certHelper = new BrameroCertHelper(result);
					string strCertificateSerial = certHelper.getSerialNumber();
					//比對有無符合序號
					if (strCertificateSerial.Equals(CertSerialNumber))
					{
						// The certificate id is read before the certificate may be deleted,
						// because it is the search key for the paired public and private keys.
						object[] certid = (object[])_aresTokenFuncs.GetCertificateID(intcertificatehandle[i]);


						//刪除憑證
						if (whichObj.Equals("0") || whichObj.Equals("1"))
						{
							_aresTokenFuncs.DeleteObj(intcertificatehandle[i]);
						}


						//刪除公開金鑰
						if (whichObj.Equals("0") || whichObj.Equals("2"))
						{
							object[] keyHandles = (object[])_aresTokenFuncs.FindRSAPublicKeyObjs("", certid);
							int[] intcertificatehandle1 = BrameroUtility.ObjectArrayHandleToIntArray(keyHandles);
							// Only the first key found with this ID is deleted, if there is one.
							if (intcertificatehandle1.Length > 0)
								_aresTokenFuncs.DeleteObj(intcertificatehandle1[0]);
						}

						//刪除私密金鑰
						if (whichObj.Equals("0") || whichObj.Equals("3"))
						{
							object[] keyHandles = (object[])_aresTokenFuncs.FindRSAPrivateKeyObjs("", certid);
							int[] intcertificatehandle1 = BrameroUtility.ObjectArrayHandleToIntArray(keyHandles);
							if (intcertificatehandle1.Length > 0)
								_aresTokenFuncs.DeleteObj(intcertificatehandle1[0]);
						}

					}
				}
			}
		}
		#endregion

		#region GetCardIDWithoutHCA 根據driver來判斷要怎麼讀取過去卡號
		/// <summary>
		/// 根據driver來判斷要怎麼讀取過去卡號
		/// </summary>
		public static string GetCardIDWithoutHCA(string DriverName)
		{
			// Reads a card id according to the driver name. One driver refreshes token info and
			// returns the token serial number, two use utility id functions, and HCA_PCSC and
			// unrecognised names return an empty string.
			AtxUtility atxUTL = new AtxUtility();

			switch (DriverName)
			{
				case BrameroDriver.DRIVER_NAME_HICOS:
					//HiCOS改成直接讀取Token SN
					_aresToken.GetTokenInfo();
					return BrameroUtility.MultiByteToWideChar(_aresToken.SerialNumber);
				case BrameroDriver.DRIVER_NAME_HCA_PCSC:
					return String.Empty;
				case BrameroDriver.DRIVER_NAME_USTC_HCC:
					return BrameroUtility.MultiByteToWideChar(atxUTL.USTC_HCC_ID());
				case BrameroDriver.DRIVER_NAME_USTC_FISC:
					return BrameroUtility.MultiByteToWideChar(atxUTL.USTC_FISC_ID());
				default:
					break;
			}
			return String.Empty;
		}
		#endregion

		#region GenKeyPair 產製金鑰對
		/// <summary>
		/// 產製電子憑證用之金鑰對
		/// </summary>
		/// <param name="sLabel">自訂的金鑰標籤</param>
		/// <param name="sID">自訂的金鑰編碼</param>
		/// <param name="bToken">宣告此金鑰物件為本裝置之物件或Session使用之物件</param>
		/// <param name="bPrivateKey">宣告此金鑰物件為動態或固定型式物件</param>
		/// <param name="bPublicKey">私密金鑰是否需要備份</param>
		/// <param name="bSensitive">金鑰敏感型態</param>
		public static void GenKeyPair(string sLabel, string sID, int bToken, int bPrivateKey, int bPublicKey, int bSensitive)
		{
			// The id is converted to multibyte before generation; the four flags are passed to the
			// library unchanged.
			object bytesID = BrameroUtility.WideCharToMultiByte(sID);
			_aresTokenFuncs.GenerateRSAKeyPair(sLabel, bytesID, bToken, bPrivateKey, bPublicKey, bSensitive);
		}
		#endregion

		#region GenCSR 產生CSR
		/// <summary>
		/// 產生CSR
		/// </summary>
		/// <param name="SubjectDN">Subject</param>
		/// <param name="hexKeyUsage">Hex型態的KeyUsage</param>
		/// <param name="KeyID"></param>
		/// <returns></returns>
		public static byte[] GenCSR(string SubjectDN, string hexKeyUsage, string KeyID)
		{
			object[] privateKeys;
			if (string.IsNullOrEmpty(KeyID))
			{
				privateKeys = (object[])_aresTokenFuncs.FindRSAPrivateKeyObjs("", "");    //該函數可能會回傳私密金鑰的handle（-1代表找不到）
			}
			else
			{
				//KeyID為Unicode編碼文字轉成ASCII格式
				object bytesID = BrameroUtility.WideCharToMultiByte(KeyID);
				privateKeys = (object[])_aresTokenFuncs.FindRSAPrivateKeyObjs("", bytesID);
			}

			// The first handle found is used for the CSR; with no KeyID, that is the first private
			// key on the token.
			int[] intPrivateHandle = BrameroUtility.ObjectArrayHandleToIntArray(privateKeys);
			if (string.IsNullOrEmpty(hexKeyUsage))
			{
				hexKeyUsage = "3100";   //預設為10-bit數位簽章、3-bit金鑰加密、12-bit文件簽章
			}
			// The hex key-usage text is converted to binary before it is handed to the CSR
			// builder.
			object[] csr = (object[])_aresTokenFuncs.GenCSRFromPrivateKey(intPrivateHandle[0], SubjectDN, BrameroUtility.BSTR_HexStringToBin(hexKeyUsage));
			return BrameroUtility.ObjectToByte(csr);
		}
		#endregion

		#region UnblockPin 解開加密卡密碼封鎖(PB)
		/// <summary>
		/// 解開加密卡密碼封鎖
		/// </summary>
		/// <param name="soPin">加密卡管理者之SOPIN碼</param>
		/// <param name="newPin">重設的新密碼</param>
		public static void UnblockPin(string soPin, string newPin)
		{

			// The SO login must succeed before the user PIN is reset, and Logout in the finally
			// block ends the SO session whether or not the reset succeeds.
			_aresToken.LoginSO(soPin);
			try
			{
				_aresToken.UnLockUserPin(newPin);
			}
			finally
			{
				_aresToken.Logout();
			}
		}
		#endregion

		#region ChangePin 更換加密卡密碼(PC)
		/// <summary>
		/// 更換加密卡密碼
		/// </summary>
		/// <param name="oldPin">原密碼</param>
		/// <param name="newPin">新密碼</param>
		public static void ChangePin(string oldPin, string newPin)
		{

			// Logs in through Login, so the PIN-storage steps apply. The session ends with Logout
			// whether or not the change succeeds.
			Login(oldPin);
			try
			{
				_aresToken.ChangeUserPin(oldPin, newPin);
			}
			finally
			{
				Logout();
			}

		}
		#endregion

		#region EncodeByCert 以單張憑證加密
		/// <summary>
		/// 增加使用憑證加密
		/// </summary>
		internal static byte[] EncodeByCert(object data, string certlist, int certMode)
		{
			// Encrypts data for certificates separated by ';'. certMode 0 reads each entry as a
			// file path, and any other value decodes it as Base64.
			if (data == null)
			{
				throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
			}

			if (string.IsNullOrEmpty(certlist))
			{
				throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
			}
			string[] certArray = certlist.Split(';');
			try
			{
				object[] ret = null;
				for (int i = certArray.GetLowerBound(0); i < certArray.Length; i++)
				{
					object[] binCert = null;
					if (certMode.Equals(0))
					{
						//檔案路徑
						byte[] certFile = BrameroUtility.ReadFile(certArray[i]);
						binCert = BrameroUtility.ByteToObject(certFile);
					}
					else
					{
						//BASE64字串
						binCert = (object[])BrameroUtility.BSTR_B64ToBin(certArray[i]);
					}

					ret = null;
					// The first certificate initializes the envelope and each later one is added,
					// with Encode after every step; only the last result is returned. For
					// "a.cer;b.cer": InitEncode with a, Encode, AddCertificate b, Encode, then
					// that output is returned.
					if (certArray.GetLowerBound(0).Equals(i))
					{
						_cmsEnv.InitEncode(data, binCert);
						ret = (object[])_cmsEnv.Encode();
					}
					else
					{
						_cmsEnv.AddCertificate(binCert);
						ret = (object[])_cmsEnv.Encode();
					}
				}
				return BrameroUtility.ObjectToByte(ret);
			}
			finally
			{
				_cmsEnv.Final();
			}

		}
		#endregion

		#region EncodeFileByCert 以單張憑證對檔案加密
		/// <summary>
		/// 使用憑證清單 加密檔案
		/// </summary>
		internal static void EncodeFileByCert(string inputFile, string certlist, string outputFile, int CMS_DATA_TYPE, int SECRET_KEY_ALG)
		{

			//修改為讀取byte 
			byte[] dataByte = BrameroUtility.ReadFile(inputFile);
			if (dataByte == null)
			{
				throw new BrameroException(MessageResource.ERROR_READ_DATA_NULL);
			}
			if (string.IsNullOrEmpty(certlist))
			{
				throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
			}
			string[] certArray = certlist.Split(';');
			// Certificates are added one at a time; EncodeFile then writes the file once for all of
			// them, and Final clears them even when a certificate cannot be read.
			try
			{
				for (int i = certArray.GetLowerBound(0); i < certArray.Length; i++)
				{

					byte[] certFile = BrameroUtility.ReadFile(certArray[i]);
					// Each entry is a certificate file path; an unreadable one stops the loop
					// before any encoding.
					if (certFile == null)
					{
						throw new BrameroException(MessageResource.ERROR_INPUT_CERTIFICATE_NULL);
					}
					object[] binCert = BrameroUtility.ByteToObject(certFile);
					_cmsEnv.AddCertificate(binCert);
				}
				_cmsEnv.EncodeFile(CMS_DATA_TYPE, SECRET_KEY_ALG, inputFile, outputFile);
			}
			finally
			{
				_cmsEnv.Final();
			}
		}
		#endregion

		#region GetTokenInfo 根據property不同 GetToken的serialNumberBase64編碼資訊
		/// <summary>
		/// 根據property不同，getToken的serialNumberBase64編碼資訊
		/// </summary>
		internal static string GetTokenInfo(string sProperty)
		{
			// Token info is refreshed first. Only the "serialNumber" property is supported; any
			// other name returns an empty string.
			_aresToken.GetTokenInfo();
			if (sProperty == "serialNumber")
			{
				object[] serialNumber = (object[])_aresToken.SerialNumber;
				byte[] snarray = BrameroUtility.ObjectToByte(serialNumber);
				return BrameroUtility.ByteArrayToString(snarray);
			}
			else
			{
				return string.Empty;
			}

		}
		#endregion

		#region GetAtrs 取得Atr
		/// <summary>
		/// GetAtrs回傳卡號ATR Base64字串陣列
		/// 直接取出字串陣列
		/// </summary>
		internal static object[] GetAtrs()
		{
			object[] cards = BrameroUtility.GetCardsATR();
			if (cards == null)
				throw new BrameroException(MessageResource.ERROR_NO_IC_CARD);

			object[] cardsAtr = new object[cards.Length];
			for (int i = 0; i < cards.Length; i++)
			{
				// Each ATR becomes upper-case hex text, one entry per inserted card.
				cardsAtr[i] = BrameroUtility.BSTR_BinToHexString(cards[i]).ToUpper();
			}
			return cardsAtr;
		}
		#endregion

		#region GetCardType 取得卡片種類
		/// <summary>
		/// GetCardType 回傳卡片種類
		/// </summary>
		internal static object[] GetCardType(object[] atrObjectArray)
		{
			string[] tmpAtrArray = new string[atrObjectArray.Length];

			for (int i = 0; i < atrObjectArray.Length; i++)
			{
				tmpAtrArray[i] = (string)atrObjectArray[i];
			}



			BrameroDriver bramero = new BrameroDriver();
			// Drivers are de-duplicated, so the result can be shorter than the ATR list. Any
			// unknown driver aborts the whole call.
			List<DriverInfo> driverList = bramero.GetDistinctDriverListByAtrList(tmpAtrArray, false);


			object[] responseString = new object[driverList.Count];

			for (int i = 0; i < driverList.Count; i++)
			{
				DriverInfo driver = driverList[i];
				if (driver.Name.Equals(BrameroDriver.DRIVER_NAME_UNKNOWN))
				{
					throw new BrameroException(MessageResource.ERROR_UNKNOWN_CARD_TYPE);
				}
				responseString[i] = driver.Type;
			}
			return responseString;
		}
		#endregion

		#region ImportPFXToToken
		/// <summary>
		/// 匯入PFX格式憑證
		/// </summary>
		internal static void ImportPFXToToken(string pfxPath, string labelString, string idString, string pincode)
		{
			
			// The PFX is loaded and imported into the currently bound token, and Final runs in the
			// finally block even if the import fails.
			AtxPfx pfx = new AtxPfx();
			pfx.Init(pfxPath);
			try
			{
				pfx.ImportToken(_aresToken, labelString, idString, pincode);
			}
			finally
			{
				pfx.Final();
				pfx = null;
			}
		}
		#endregion

		#region VerifyUbKeyDate 驗證UbKey時間參數
		/// <summary>
		/// Parses a stamp made of a slash-separated date, a 上午/下午 marker and an h:m:s time. Month
		/// and day are padded to two digits, and the hour gains 12 when the marker is 下午. The
		/// joined digits are read as a number and subtracted from the current time written as
		/// yyyyMMddHHmmss; a difference beyond ±1200 throws. Example: stamps differing only by 5
		/// minutes 30 seconds differ by 530 and pass.
		/// </summary>
		internal static void VerifyUbKeyDate(string oldTime)
		{
			//修改時間內容為數字加總 請最大 時間20分鐘內
			string[] line = oldTime.Split(' ');
			string[] date = line[0].Split('/');
			if (date[1].Length < 2)
				date[1] = "0" + date[1];
			if (date[2].Length < 2)
				date[2] = "0" + date[2];


			//如果時間是下午的話 加12小時
			string[] time = line[2].Split(':');
			if (line[1].Equals("下午"))
			{
				int iTime = Convert.ToInt32(time[0]);
				iTime += 12;
				time[0] = iTime.ToString();
			}
			string iResult = date[0] + date[1] + date[2] + time[0] + time[1] + time[2];

			//取出上一筆更新時間 和現在時間做相減
			

			double intBefore = double.Parse(iResult);
			double intNow = double.Parse((DateTime.Now).ToString("yyyyMMddHHmmss"));
			double intResult = intBefore - intNow;




			if (intResult > 1200 || intResult < -1200)
			{

				//"UBKEY已經過期"
				throw new BrameroException("解鎖密碼已過期");
			}
		}
		#endregion

		#region GetVersion 取得元件版號
		/// <summary>
		/// 取得版號
		/// </summary>
		internal static string GetVersion()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			System.Reflection.AssemblyName calledAssemblyName = assembly.GetName();
			Version versionInfo = calledAssemblyName.Version;
			// Also hands the version text to PincodeForm before returning it.
			PincodeForm.InputVar(Convert.ToString(versionInfo));
			return Convert.ToString(versionInfo);
		}
		#endregion

		#region RSASignAlg 指定合規RSA簽章
		internal static void RSASignAlg(int index)
		{
			// Changes the algorithm for every later signature and added signer in the process,
			// since the field is static.
			_RSASignAlg = index;
		}
		#endregion
	}
}
