/*
 * Builds XML export files for outbound goods and tracks them in the database. ExportInvR writes
 * one event-style XML of a work task's codes at its top non-pallet level. ExportInvS writes a
 * DataList XML either from a task's code hierarchy or, when a bill number is given, from that
 * bill's detail batches through GenerateInvBatchAndData. ExportInvRToXML checks spreadsheet rows,
 * maps each code to a stored JCode and writes one file per bill, recording bills through InsertInv
 * and results in WMS_ConvertLogs. The export methods write under exportFile\inv in the application
 * base directory, and two of them resolve file paths through GetPathInside.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Mirara.Business
{
    /// <summary>
    /// TRC_WorkTask
    /// </summary>
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
		/// <param name="bytes">原始数据</param>
		/// <returns></returns>
		public byte[] Compress(byte[] bytes)
		{
			// GZip-compresses the whole array; a null array throws inside CompressCore.
			return CompressCore(bytes);
		}

		/// <summary>
		/// Resolves relative against baseDir and throws unless the result stays under it. For
		/// example, baseDir "/app/inv" becomes root "/app/inv/", and relative "../x" resolves to
		/// "/app/x", which does not start with root, so it throws. A null relative resolves to root
		/// itself. The comparison ignores case.
		/// </summary>
		private static string GetPathInside(string baseDir, string relative)
		{
			string root = Path.GetFullPath(baseDir);
			// The trailing separator keeps a sibling folder such as "/app/inv2" from passing the
			// prefix check against "/app/inv".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(root, relative ?? ""));
			if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("文件路径不在导出目录内：" + relative);
			return full;
		}

		private static byte[] CompressCore(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress);
				zipStream.Write(bytes, 0, bytes.Length);
				// Closing the GZipStream writes the gzip trailer before ToArray reads the buffer.
				// ToArray still works on the MemoryStream after the gzip stream has closed it.
				zipStream.Close();
				return ms.ToArray();
			}
		}

		/// <summary>
		/// 出库码导出
		/// </summary>
		/// <param name="TaskNo"></param>
		/// <param name="BatchNo"></param>
		/// <param name="ProductOn"></param>
		/// <param name="ToAgent"></param>
		/// <param name="User"></param>
		/// <param name="Address"></param>
		/// <param name="InvNo"></param>
		/// <returns></returns>
		public string ExportInvR(string TaskNo, string BatchNo, string ProductOn, string ToAgent, string User, string Address, string InvNo)
		{
			string rMsg = "";
			string path = "";
			string FileName = "";
			try
			{
				// Indexing [0] throws when no task matches; the catch then turns that into the "0"
				// result.
				TRC_WorkTask workTask = this.GetWorkTask("", TaskNo)[0];

				//获取文件导出格式
				TRC_ParaSet formatFileName = trcparaset.GetParaSetInfo("", "FormatFileName");

				List<TRC_Product> productList = trcProduct.GetProductToTypeNo(workTask.TypeNo);

				TRC_Product product = new TRC_Product();

				// With zero or several products for the type, product stays a blank entity, so its
				// placeholders below are replaced with null, which removes them.
				if (productList.Count == 1)
					product = productList[0];

				if (formatFileName == null)
				{
					rMsg = "请设置导出文件格式";
					return "0";
				}

				// The configured FormatFileName value is a template whose bracketed placeholders
				// are swapped for task and product values. Size, spec and line placeholders are
				// simply dropped.
				string newFileName = formatFileName.ParaValue;

				if (newFileName.Contains("[产品]")) newFileName = newFileName.Replace("[产品]", workTask.lb_Product);
				if (newFileName.Contains("[产品编号]")) newFileName = newFileName.Replace("[产品编号]", product.ProductNo);
				if (newFileName.Contains("[子类编码]")) newFileName = newFileName.Replace("[子类编码]", product.TypeNo);
				if (newFileName.Contains("[批次]")) newFileName = newFileName.Replace("[批次]", workTask.BatchNo);
				if (newFileName.Contains("[任务号]")) newFileName = newFileName.Replace("[任务号]", workTask.TaskNo);
				if (newFileName.Contains("[包装规格]")) newFileName = newFileName.Replace("[包装规格]", "");
				if (newFileName.Contains("[规格]")) newFileName = newFileName.Replace("[规格]", "");
				if (newFileName.Contains("[生产线]")) newFileName = newFileName.Replace("[生产线]", "");
				// A null ProductOn makes .Value throw, and the catch returns "0".
				if (newFileName.Contains("[生产日期]")) newFileName = newFileName.Replace("[生产日期]", workTask.ProductOn.Value.ToString("yyyyMMdd"));

				// Strips the listed punctuation from the expanded name so it can serve as a single
				// file name in the export folder.
				string safeName = newFileName;
				safeName = safeName.Replace("%", "");
				safeName = safeName.Replace("/", "");
				safeName = safeName.Replace("|", "");
				safeName = safeName.Replace("\\", "");
				safeName = safeName.Replace("!", "");
				safeName = safeName.Replace("~", "");
				safeName = safeName.Replace("@", "");
				safeName = safeName.Replace("#", "");
				safeName = safeName.Replace("$", "");
				safeName = safeName.Replace("%", "");
				safeName = safeName.Replace("^", "");
				safeName = safeName.Replace("&", "");
				safeName = safeName.Replace("*", "");
				safeName = safeName.Replace("<", "");
				safeName = safeName.Replace(">", "");
				safeName = safeName.Replace(":", "");
				safeName = safeName.Replace("+", "");
				safeName = safeName.Replace("_", "");
				safeName = safeName.Replace(",", "");
				//生成路径
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"exportFile\inv\");
				if (!Directory.Exists(path)) Directory.CreateDirectory(path);
				//生成文件名称
				FileName = Path.Combine(path, string.Format("{0}.xml", safeName));
				// An existing export with the same name is deleted first, so each run replaces the
				// previous file.
				if (File.Exists(FileName))
				{
					//文件已存在则删除
					File.Delete(FileName);
				}

				CodeEntityExport exportroot = new CodeEntityExport();
				TRC_PackSpec packSpec = trcpackspec.GetPackSpecList(workTask.PackSpecNo)[0];
				int isPallet = (int)packSpec.LastIsPallet;
				// Pallet levels are excluded from the export level. For example, LevelCount 3 with
				// LastIsPallet 1 gives maxLevel 2, so codes are read at level 2.
				int maxLevel = (int)packSpec.LevelCount - isPallet;

				List<TRC_TrackCode_Export> data = new List<TRC_TrackCode_Export>();
				//获取底层数据
				data = GetTaskJcode(workTask.TaskNo, maxLevel.ToString());

				//构建XmlDocument
				XNamespace xsiNS = "http://www.w3.org/2001/XMLSchema-instance";
				XDocument xmlDoc = new XDocument();
				xmlDoc.Declaration = new XDeclaration("1.0", "UTF-8", "yes");
				XElement root = new XElement("Document");
				root.SetAttributeValue(XNamespace.Xmlns + "xsi", xsiNS.ToString());
				root.SetAttributeValue(xsiNS + "noNamespaceSchemaLocation", "终端接口XML Schema-2.0.xsd");
				root.SetAttributeValue("SN", "YOUR_SN");
				root.SetAttributeValue("License", "YOUR_LICENSE");
				xmlDoc.Add(root);
				XElement events = new XElement("Events");
				root.Add(events);
				XElement Event = new XElement("Event", new XAttribute("Name", "SalesWareHouseOut"), new XAttribute("MainAction", "WareHouseOut"));
				events.Add(Event);

				XElement ActionMaping = new XElement("ActionMaping", new XElement("Action", new XAttribute("Name", "WareHouseOut"),
					new XElement("ActionData", "Code"),
					new XElement("ActionData", "CorpOrderID"),
					new XElement("ActionData", "Actor"),
					new XElement("ActionData", "ActDate")));
				Event.Add(ActionMaping);

				XElement DataMaping = new XElement("DataMaping",
					new XElement("MetaData", new XAttribute("Name", "Code"), new XAttribute("Type", "String")),
					new XElement("MetaData", new XAttribute("Name", "CorpOrderID"), new XAttribute("Type", "String")),
					new XElement("MetaData", new XAttribute("Name", "Actor"), new XAttribute("Type", "String")),
					new XElement("MetaData", new XAttribute("Name", "ActDate"), new XAttribute("Type", "Date")));
				Event.Add(DataMaping);

				XElement DataField = new XElement("DataField");
				Event.Add(DataField);
				// One timestamp is taken before the loop, so every Data element carries the same
				// ActDate.
				string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				foreach (TRC_TrackCode_Export exportCode in data)
				{
					// Each code becomes one Data row, with the task number as CorpOrderID and an
					// empty Actor.
					DataField.Add(new XElement("Data", new XAttribute("Code", exportCode.JCode), new XAttribute("CorpOrderID", workTask.TaskNo), new XAttribute("Actor", ""), new XAttribute("ActDate", date)));
				}
				xmlDoc.Save(FileName);

				TRC_WorkTaskLog log = new TRC_WorkTaskLog
				{
					TaskNo = workTask.TaskNo,
					AddBy = ManageProvider.Provider.Current().UserName,
					ActionDescription = "导出出库单",
					ActionType = "状态"
				};
				rMsg = "任务【" + workTask.TaskNo + "】导出成功";
				// Returns only the file name, not the full path; "0" marks failure.
				return string.Format("{0}.xml", safeName);
			}
			catch (Exception ex)
			{
				rMsg = ex.Message;
				return "0";
			}
		}


		/// <summary>
		/// 转换出库码
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="filename"></param>
		/// <param name="filepath"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public bool ExportInvRToXML_Proc(DataTable dt, string filename, string filepath, out string msg)
		{
			// Hands the whole table to a stored procedure as a table parameter; this method does
			// no conversion itself.
			try
			{
				List<DbParameter> parameters = new List<DbParameter>();
				parameters.Add(Mirara.DataAccess.DbFactory.CreateDbParameter("@filename", filename));
				parameters.Add(Mirara.DataAccess.DbFactory.CreateDbParameter("@excelpath", filepath));
				parameters.Add(Mirara.DataAccess.DbFactory.CreateDbParameter("@CutlayhdList", dt));
				DataTable dd = base.Database.FindTableByProc("USP_ExcelTableToWmsInvXML", parameters.ToArray());
				// Success depends only on the first cell of the first result row matching the
				// procedure's success text. Any other text is returned in msg with false.
				msg = dd.Rows[0][0].ToString();
				if (msg == "转换成功")
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				msg = "转换出现异常错误：" + ex.ToString();
				return false;
			}
		}

		public bool ExportInvRToXML(DataTable dt, string filename, string filepath, out string msg)
		{
			IDatabase db = this.Database;
			// The transaction is rolled back on every early return and committed only after all
			// bills are written.
			DbTransaction trans = db.BeginTrans();
			// One log object is reused: each error path inserts it with Status 0, and each written
			// bill inserts it again with that bill's count.
			WMS_ConvertLogs logs = new WMS_ConvertLogs()
			{
				BillType = "出库单",
				FileName = filename,
				IsAgain = 0,
				Source = "FTP服务器",
				ExcelPath = filepath,
				TaskTime = DateTime.Now
			};
			try
			{
				//处理出库单内容
				List<string> invNos = new List<string>();	//存储的出库单号
				List<ExcelToXml> itemlst = new List<ExcelToXml>();
				Hashtable jcodehs = new Hashtable();
				// Columns are read by position: 0 bill number, 2 scan time, 3 box, 4 case, 5 split
				// flag Y/N, 6 pallet, 8 actor, 9 code.
				if (dt != null && dt.Rows.Count > 0)
				{

					foreach (DataRow dr in dt.Rows)
					{
						// The first row with an empty bill number ends the read, so later rows are
						// ignored.
						if (dr[dt.Columns[0].ColumnName].ToString() == "") break;
						//1.获取出库单号
						if (!invNos.Contains(dr[dt.Columns[0].ColumnName].ToString()))
						{
							invNos.Add(dr[dt.Columns[0].ColumnName].ToString());
						}
						//2.获取监管码,并给实体Code成员赋值
						string Code = string.Empty;
						// With flag N the code is assembled from zero-padded parts. Box "123",
						// case "45" and pallet "7" give "00000123" + "0000000045" + "0007", a
						// 22-character code. Column 9 must then be empty.
						if (dr[dt.Columns[5].ColumnName].ToString() == "N")
						{
							//2.1 如果为N，获取盒码，外箱码，板托码，并拼接
							string box = dr[dt.Columns[3].ColumnName].ToString().PadLeft(8, '0');
							string Case = dr[dt.Columns[4].ColumnName].ToString().PadLeft(10, '0');
							string pallet = dr[dt.Columns[6].ColumnName].ToString().PadLeft(4, '0');
							Code = box + Case + pallet;
							//验证Excel数据内容是否错误
							if (dr[dt.Columns[9].ColumnName].ToString() != "")
							{
								msg = "有监管码，但拆零=N";
								logs.Status = 0;
								logs.Message = msg;
								base.Database.Insert<WMS_ConvertLogs>(logs);
								trans.Rollback();
								return false;
							}
						}
						else if (dr[dt.Columns[5].ColumnName].ToString() == "Y")
						{
							//2.2 如果为Y，则直接获取监管码
							Code = dr[dt.Columns[9].ColumnName].ToString();
							if (Code == "")
							{
								msg = "无监管码，但拆零=Y";
								logs.Status = 0;
								logs.Message = msg;
								base.Database.Insert<WMS_ConvertLogs>(logs);
								trans.Rollback();
								return false;
							}
						}
						else
						{
							msg = "拆箱数据格式错误";
							logs.Status = 0;
							logs.Message = msg;
							base.Database.Insert<WMS_ConvertLogs>(logs);
							trans.Rollback();
							return false;
						}
						//3.封装实体
						ExcelToXml item = new ExcelToXml
						{
							Actor = dr[dt.Columns[8].ColumnName].ToString(),
							JCode = Code,
							ScanOn = dr[dt.Columns[2].ColumnName].ToString(),
							billNo = dr[dt.Columns[0].ColumnName].ToString()
						};
						// A code that repeats anywhere in the sheet, even under another bill,
						// fails the whole conversion.
						if (jcodehs.ContainsKey(Code))
						{
							msg = "提供的监管码存在重复(" + Code + ")";
							logs.Status = 0;
							logs.Message = msg;
							base.Database.Insert<WMS_ConvertLogs>(logs);
							trans.Rollback();
							return false;
						}
						else
						{
							jcodehs[Code] = Code;
						}
						itemlst.Add(item);
					}
				}
				//4.校验码的有限性
				foreach (var item in itemlst)
				{
					//出码
					TRC_TrackCode_Export trc = base.Database.FindEntityByWhere<TRC_TrackCode_Export>(" and (AppendCode=@JCode or JCode=@JCode)", new DbParameter[] { Mirara.DataAccess.DbFactory.CreateDbParameter("@JCode", item.JCode) });
					// When the lookup finds no JCode, the bill is recorded with status -1 before
					// the rollback and failure return.
					if (trc.JCode == null)
					{
						InsertInv(item.billNo, -1);
						msg = "追溯码或物流码（" + item.JCode + "）校验失败";
						logs.Status = 0;
						logs.Message = msg;
						base.Database.Insert<WMS_ConvertLogs>(logs);
						trans.Rollback();
						return false;
					}
					// Replaces the sheet value with the stored JCode, so a match found through
					// AppendCode is written out as its JCode.
					item.JCode = trc.JCode;

				}
				//按出库单号分组，一张出库单生成一个出库xml
				foreach (var billNo in invNos)
				{
					// Each bill gets its own folder and file. Bill "B1" becomes
					// exportFile/inv/B1/B1.xml.
					string outpath = string.Format(@"{0}/{1}.xml", billNo, billNo);
					// A bill number that would resolve outside the export folder throws here; the
					// catch then rolls back and logs the error.
					string path = GetPathInside(AppDomain.CurrentDomain.BaseDirectory + "/exportFile/inv/", outpath);
					// The bill is recorded with status 60 before its file is written.
					InsertInv(billNo, 60);
					ZENLENIA.Track.Stock_CITIC si = new ZENLENIA.Track.Stock_CITIC();
					si.StockAction = "WareHouseOut";
					si.Name = "SalesWareHouseOut";
					si.BillNo = billNo;
					// Only the rows belonging to this bill go into its file, in sheet order.
					var codes = itemlst.Where(x => x.billNo == billNo).ToList();
					foreach (var item in codes)
					{
						si.Codes.Add(new ZENLENIA.Track.Stock_CITIC_Code
						{
							JCode = item.JCode,
							Actor = item.Actor,
							ScanOn = item.ScanOn
						});
					}
					logs.Count = codes.Count;
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					si.SaveTo(path);
					logs.ResultBillNo = billNo;
					logs.Status = 1;//成功状态
					base.Database.Insert<WMS_ConvertLogs>(logs);
				}
				trans.Commit();
				msg = "文件转换成功";
				return true;
			}
			catch (Exception ex)
			{
				trans.Rollback();
				msg = "转换出现异常错误：" + ex.ToString();
				// The stored message is capped at 450 characters.
				logs.Message = msg.Length > 450 ? msg.Substring(0, 450) : msg;
				base.Database.Insert<WMS_ConvertLogs>(logs);
				return false;
			}
		}

		/// <param name="BillNo"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		public int InsertInv(string BillNo, int status)
		{
			// Replaces any earlier WMS_Inv rows for the bill, so repeated calls leave one row
			// holding the latest status. PO repeats the bill number and InvType is fixed at 1. The
			// return value is always 1.
			int count = base.Database.FindCount<WMS_Inv>("InvNo", BillNo);
			if (count > 0)
			{
				base.Database.Delete<WMS_Inv>("InvNo", BillNo);
			}
			WMS_Inv inv = new WMS_Inv()
			{
				InvNo = BillNo,
				PO = BillNo,//按出库单号处理
				InvType = 1,
				Status = status
			};
			base.Database.Insert<WMS_Inv>(inv);

			return 1;
		}


		/// <summary>
		/// 出库导出
		/// </summary>
		/// <param name="TaskNo"></param>
		/// <param name="ToProvince"></param>
		/// <param name="ToCity"></param>
		/// <param name="ToCounty"></param>
		/// <param name="ToAgent"></param>
		/// <param name="User"></param>
		/// <param name="Address"></param>
		/// <param name="InvOn"></param>
		/// <param name="toUnitType">渠道类型</param>
		/// <param name="toUnitCode">渠道唯一编码 渠道类型为1时必填</param>
		/// <returns></returns>
		public string ExportInvS(string TaskNo, string ToProvince, string ToCity, string ToCounty, string ToAgent, string User, string Address, string InvOn, string toUnitType, string toUnitCode, string InvNo = null)
		{
			TRC_TrackCodeBll trackCodeBll = new TRC_TrackCodeBll();
			string rMsg = "";
			string path = "";
			string FileName = "";
			string filePath = "";//最终生成文件
			try
			{
				TRC_WorkTask workTask = this.GetWorkTask("", TaskNo)[0];
				// InvNo is trimmed, so a blank or whitespace-only value selects the task-based
				// export below.
				InvNo = (InvNo ?? "").Trim();
				if (!string.IsNullOrEmpty(InvNo))
				{
					// When exporting by bill, the task's fields are repurposed: the batch becomes
					// the bill number, the task number is cleared, and the type comes from the
					// bill's first detail row, or null when it has none.
					var wmInv = new Mirara.Repository.RepositoryFactory<WMS_InvDetail>().Repository().FindList("InvNo", InvNo).FirstOrDefault();
					workTask.TaskNo = null;
					workTask.BatchNo = InvNo;
					workTask.TypeNo = wmInv == null ? null : wmInv.ProductNo;
				}

				//生产单位名称
				string corpName = corpNames;

				List<TRC_Product> productList = trcProduct.GetProductToTypeNo(workTask.TypeNo);

				TRC_Product product = new TRC_Product();

				if (productList.Count == 1)
					product = productList[0];
				//获取文件导出格式
				TRC_ParaSet formatFileName = trcparaset.GetParaSetInfo("", "FormatFileName");

				if (formatFileName == null)
				{
					rMsg = "请设置导出文件格式";
					return "0";
				}

				string newFileName = formatFileName.ParaValue;

				if (newFileName.Contains("[产品]")) newFileName = newFileName.Replace("[产品]", workTask.lb_Product);
				if (newFileName.Contains("[产品编号]")) newFileName = newFileName.Replace("[产品编号]", product.ProductNo);
				if (newFileName.Contains("[子类编码]")) newFileName = newFileName.Replace("[子类编码]", product.TypeNo);
				if (newFileName.Contains("[批次]")) newFileName = newFileName.Replace("[批次]", workTask.BatchNo);
				if (newFileName.Contains("[任务号]")) newFileName = newFileName.Replace("[任务号]", workTask.TaskNo);
				if (newFileName.Contains("[包装规格]")) newFileName = newFileName.Replace("[包装规格]", "");
				if (newFileName.Contains("[规格]")) newFileName = newFileName.Replace("[规格]", "");
				if (newFileName.Contains("[生产线]")) newFileName = newFileName.Replace("[生产线]", "");
				if (newFileName.Contains("[生产日期]")) newFileName = newFileName.Replace("[生产日期]", workTask.ProductOn.Value.ToString("yyyyMMdd"));

				int SMoreFiles = 0;
				int count = 0;
				//获取是否分文件导出
				TRC_ParaSet MoreFiles = trcparaset.GetParaSetInfo("", "SMoreFiles");

				// The SMoreFiles value is read from settings when present.
				if (MoreFiles != null) SMoreFiles = Convert.ToInt32(MoreFiles.ParaValue);

				string safeName = newFileName;
				safeName = safeName.Replace("%", "");
				safeName = safeName.Replace("/", "");
				safeName = safeName.Replace("|", "");
				safeName = safeName.Replace("\\", "");
				safeName = safeName.Replace("!", "");
				safeName = safeName.Replace("~", "");
				safeName = safeName.Replace("@", "");
				safeName = safeName.Replace("#", "");
				safeName = safeName.Replace("$", "");
				safeName = safeName.Replace("%", "");
				safeName = safeName.Replace("^", "");
				safeName = safeName.Replace("&", "");
				safeName = safeName.Replace("*", "");
				safeName = safeName.Replace("<", "");
				safeName = safeName.Replace(">", "");
				safeName = safeName.Replace(":", "");
				safeName = safeName.Replace("+", "");
				safeName = safeName.Replace("_", "");
				//生成路径
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"exportFile\inv\");
				if (!Directory.Exists(path)) Directory.CreateDirectory(path);
				//生成文件名称
				string XmlNewFileName = string.IsNullOrEmpty(InvNo) ? safeName : InvNo;
				// FileName has no extension yet; "_n.xml" is appended when saving.
				FileName = GetPathInside(path, XmlNewFileName);

				string manCode = ConfigHelper.AppSettings("manCode");
				//构建XmlDocument
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				System.Xml.XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
				xmlDoc.AppendChild(declaration);
				System.Xml.XmlElement traceData = xmlDoc.CreateElement("DataList");
				traceData.SetAttribute("corpName", corpName);
				traceData.SetAttribute("toUnitType", toUnitType);
				traceData.SetAttribute("manCode", manCode);
				traceData.SetAttribute("dataType", "wareHouseOut");
				traceData.SetAttribute("version", "1.1");
				traceData.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
				System.Xml.XmlAttribute attr = xmlDoc.CreateAttribute("xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
				attr.Value = "兽药产品出库数据1.1.xsd";
				traceData.SetAttributeNode(attr);

				xmlDoc.AppendChild(traceData);
				System.Xml.XmlElement Product = xmlDoc.CreateElement("Product");
				Product.SetAttribute("productName", product.ProductName);
				Product.SetAttribute("pzwh", product.AuthorizedNo);
				traceData.AppendChild(Product);
				if (string.IsNullOrEmpty(InvNo))
				{
					System.Xml.XmlElement xBatch = xmlDoc.CreateElement("Batch");
					xBatch.SetAttribute("batchNo", workTask.BatchNo);
					xBatch.SetAttribute("operator", User);
					// Dashes in the date become slashes, for example "2020-01-02" becomes
					// "2020/01/02".
					xBatch.SetAttribute("oprDate", InvOn.Replace('-', '/'));
					xBatch.SetAttribute("toProvince", ToProvince);
					xBatch.SetAttribute("toCity", ToCity);
					xBatch.SetAttribute("toCounty", ToCounty);
					xBatch.SetAttribute("toUnit", ToAgent);
					// The channel code attribute is written only for channel type "1".
					if (toUnitType == "1")
					{
						xBatch.SetAttribute("toUnitcode", toUnitCode);
					}
					Product.AppendChild(xBatch);
					//获取流通信息
					CodeEntityExport level2 = new CodeEntityExport();

					TRC_PackSpec packSpec = trcpackspec.GetPackSpecList(workTask.PackSpecNo)[0];

					int isPallet = (int)packSpec.LastIsPallet;
					// Unlike ExportInvR, maxLevel here is the full LevelCount, with pallets
					// handled by isPallet below.
					int maxLevel = (int)packSpec.LevelCount;
					//出货层数据
					IList<TRC_TrackCode_Export> data = trackCodeBll.VeterinaryExport(workTask.TaskNo, "", null, false);

					//生成二级流通结构
					foreach (TRC_TrackCode_Export exportCode in data)
					{
						// Skips codes that have PackFlag 3 and sit at or below the non-pallet
						// levels. With LevelCount 3 and one pallet level, such codes at levels 1
						// and 2 are left out of the shipping structure.
						if (exportCode.Level <= maxLevel - isPallet && exportCode.PackFlag == 3) continue;
						level2.AddCode(exportCode.JCode, exportCode.ParentJCode, (int)exportCode.Level, 2);
					}
					//发货数据
					foreach (CodeEntity c in level2.Root)
					{
						// Only top-level roots at exactly maxLevel are written as shipped codes.
						if (c.Level != maxLevel) continue;

						System.Xml.XmlElement e = xmlDoc.CreateElement("Data");
						e.SetAttribute("code", c.JCode);
						xBatch.AppendChild(e);
					}

					//生成完整流通结构
					CodeEntityExport fullRoot = new CodeEntityExport();
					fullRoot.isRoot = true;
					IList<TRC_TrackCode_Export> datas = trackCodeBll.VeterinaryExport("", workTask.TaskNo, null, false);
					foreach (TRC_TrackCode_Export c in datas)
					{
						// The full structure holds only codes not already in the shipping
						// structure and having a parent.
						if (level2.Data.Where(m => m.JCode == c.JCode).Count() <= 0 && !string.IsNullOrEmpty(c.ParentJCode))
						{
							fullRoot.AddCode(c.JCode, c.ParentJCode, (int)c.Level, 2);
						}
					}

					foreach (CodeEntity c in fullRoot.Root)
					{
						c.ToXML(p =>
						{
							// With a pallet level, only nodes at or below maxLevel - isPallet are
							// emitted from the ToXML walk; without one, every node visited is
							// emitted.
							if (isPallet > 0)
							{
								if (p.Level <= maxLevel - isPallet)
								{
									System.Xml.XmlElement e = xmlDoc.CreateElement("Data");
									e.SetAttribute("code", p.JCode);
									xBatch.AppendChild(e);
								}
							}
							else
							{
								System.Xml.XmlElement e = xmlDoc.CreateElement("Data");
								e.SetAttribute("code", p.JCode);
								xBatch.AppendChild(e);

							}
						});
					}
				}
				else
				{

					// Each detail row of the bill adds one Batch element, and the bill is then
					// marked with status 60.
					List<WMS_InvDetail> detail = new RepositoryFactory<WMS_InvDetail>().Repository().FindList("InvNo", InvNo);
					foreach (var item in detail)
					{
						var batchEle = GenerateInvBatchAndData(xmlDoc, InvNo, item.BatchNo, User, InvOn, ToProvince, ToCity, ToCounty, ToAgent, toUnitType, toUnitCode);
						Product.AppendChild(batchEle);
					}
					//更新出库单导出标识
					WMS_InvBll bll = new WMS_InvBll();
					bll.Update(InvNo, 60);
				}
				// The file is saved only when Product has child elements. Then count goes from 0
				// to 1 and the file is written as name_1.xml after any old copy is deleted. With
				// no children nothing is written, yet name_0.xml is still returned.
				if (Product.ChildNodes.Count > 0)
				{
					if (File.Exists(FileName + "_" + count + ".xml"))
					{
						//文件已存在则删除
						File.Delete(FileName + "_" + count + ".xml");
					}
					count++;
					xmlDoc.Save(FileName + "_" + count + ".xml");
				}
				//生成文件

				filePath = FileName + "_" + count + ".xml";
				TRC_WorkTaskLog log = new TRC_WorkTaskLog
				{
					TaskNo = workTask.TaskNo,
					AddBy = ManageProvider.Provider.Current().UserName,
					ActionDescription = "导出出库单",
					ActionType = "状态"
				};
				rMsg = "任务【" + workTask.TaskNo + "】导出成功";
				return XmlNewFileName + "_" + count + ".xml";

			}
			catch (Exception ex)
			{
				rMsg = ex.Message;
				return "0";
			}
		}


		public System.Xml.XmlElement GenerateInvBatchAndData(System.Xml.XmlDocument xmlDoc,string InvNo, string BatchNo, string User, string InvOn, string ToProvince, string ToCity, string ToCounty, string ToAgent, string toUnitType, string toUnitCode)
		{
			// Builds a detached Batch element for one bill batch. The caller must append it to the
			// document that created it. One Data child is added for each code returned for the
			// bill and batch.
			System.Xml.XmlElement xRecords = xmlDoc.CreateElement("Batch");
			xRecords.SetAttribute("batchNo", BatchNo);
			xRecords.SetAttribute("operator", User);
			xRecords.SetAttribute("oprDate", InvOn.Replace('-', '/'));
			xRecords.SetAttribute("toProvince", ToProvince);
			xRecords.SetAttribute("toCity", ToCity);
			xRecords.SetAttribute("toCounty", ToCounty);
			xRecords.SetAttribute("toUnit", ToAgent);
			if (toUnitType == "1")
			{
				xRecords.SetAttribute("toUnitcode", toUnitCode);
			}
			TRC_TrackCodeBll trackCodeBll = new TRC_TrackCodeBll();
			List<TRC_TrackCode_Export> CodeLists = trackCodeBll.VeterinaryExportForWmsInv(InvNo, BatchNo);

			foreach (TRC_TrackCode_Export c in CodeLists)
			{
				System.Xml.XmlElement pallt = xmlDoc.CreateElement("Data");
				pallt.SetAttribute("code", c.JCode);
				xRecords.AppendChild(pallt);
			}
			return xRecords;
		}

		/// <summary>
		/// 转库文件回传
		/// </summary>
		/// <param name="BatchNo">批次号</param>
		/// <param name="TaskNo">任务号</param>
		/// <param name="Path">生成文件的路径</param>
		/// <param name="jqgridparam">工单status状态为2或3</param>
		/// <returns></returns>
		public DataTable GetBackTaskList(string BatchNo, string TaskNo, string Path, ref JqGridParam jqgridparam, string FileTime = "")
		{
			DataTable dt = new DataTable();
			try
			{
				// Lists the files in the Task subfolder of Path under the application base
				// directory.
				string[] dir = Directory.GetFiles(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path + "/Task/"));
				List<string> backTask = new List<string>();
				List<string> listUndone = new List<string>();
				foreach (string item in dir)
				{
					FileInfo f = new FileInfo(item);
					if (!string.IsNullOrEmpty(FileTime))
					{
						// With FileTime set, only files whose last write time formats to exactly
						// that second are kept in this first pass.
						if (f.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") != FileTime)
						{
							continue;
						}
					}
					// The task number is the file name up to the first underscore, for example
					// "T001_x.xml" gives "T001".
					backTask.Add(f.Name.Split('_')[0]);
				}
				// The task numbers taken from file names go to GetPageList as an array argument,
				// and the result gains two added columns.
				dt = GetPageList(BatchNo, TaskNo, "1", "", "", ref jqgridparam, backTask.ToArray(), "", "", "", "", "", "", "", "", "", "", "", "");
				dt.Columns.Add("BackTome");
				dt.Columns.Add("FileName");
				// This pass scans every file again without the FileTime check. A row matched by
				// several files keeps the time and name of the last one listed.
				foreach (string item in dir)
				{
					FileInfo f = new FileInfo(item);
					//更具文件名匹配工单
					foreach (DataRow dr in dt.Rows)
					{
						if (dr["TaskNo"].ToString() == f.Name.Split('_')[0])
						{
							dr["BackTome"] = f.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
							dr["FileName"] = f.Name;
						}
					}
				}
				return dt;
			}
			catch (Exception ex)
			{
				// Rethrowing with throw ex resets the exception's stack trace to this line.
				throw ex;
			}
		}
    }
}
