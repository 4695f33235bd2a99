/*
 * Handles a page's document buttons: Action takes a command code and runs one case against the
 * page's DataSet, session values and a data service. Each case checks its inputs and shows
 * messages through MessageBox. It then saves or confirms the document, posts stock, fills a
 * simulation table, prints, or builds a new document that it stores in session "tmpdataset" and
 * opens with GotoChild. OutNoCheck and OutNoExpand parse factory-number lists such as "5-8,18"
 * before saving. SqlQuote and SqlNumber prepare values for the SQL text that every query builds by
 * concatenation. Printing goes through BuildXml, which lays out receive or issue lines at 13 per
 * page and stores the XML in reportset.
 */
using System;
using System.Data;
using System.IO;
using MagicControls;

namespace ExdButton
{
	/// <summary>
	/// ExdButton 的摘要说明。
	/// </summary>
	public class ExdButton : System.Web.UI.WebControls.WebControl, System.Web.UI.INamingContainer
	{
		//过单按钮的事件处理
		//采购入库单
		//1、按transcode=‘1000’确定采购订单转采购入库按钮
		//2、按transcode=‘1001’保存采购入库单明细的按钮
		//3、按transcode=‘1002’保存出库单明细的按钮

		//备料日捷功能：
		//1、按transcode=‘1004’确定备料模拟查询功能
		//2、按transcode=‘1005’确定备料模拟查询功能可用
		//3、按transcode=‘1006’确定备料/返修能量输出表

		//4、按transcode=‘1007’确定入库单确认
		//5、按transcode=‘1008’确定出库单确认

		public void Action(string CommandName,DataSet dataSet1)
		{
			// A fresh ButtonArray is created on every call and added as a child of this control
			// before any of its helpers are used; every case then works through this one instance.
			MagicControls.ButtonArray ButtonArray1 = new MagicControls.ButtonArray();
			this.Controls.Add(ButtonArray1);
			// ParentObjUrl is read once here and is the base that GotoChild and ReturnParent use
			// in the navigating cases.
			string ParentObjUrl = ButtonArray1.GetProperty(dataSet1,"SelfAbsUrl");

			// CommandName carries the transcode; a code with no case reaches default and does
			// nothing.
			switch(CommandName)
			{
				case "1000":
				{
					// Ten of the cases act only when the grandparent control's runtime type name
					// is exactly this string; otherwise they fall to break silently, with no
					// message. Cases 1003, 1007 and 1008 skip this check.
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						//采购订单确认后，可以生成采购入库单
						if(ButtonArray1.GetConfirmFlag(dataSet1)!=1)
						{
							// The purchase order must have a confirm flag of exactly 1 before a
							// receipt can be built from it.
							ButtonArray1.MessageBox("采购订单尚未确认，目前不能转入库单！");
							return;
						}

						MagicControls.localhost.DataService myDataService = new MagicControls.localhost.DataService();
						// The poreceipt result only supplies Tables[0]; one header row is appended
						// per hph row, with a single-space receipt number and today's date.
						DataSet myDataSet = myDataService.GetEntityExWhere("poreceipt", 1000, "cn", "where poreceiptno is null");
						foreach(DataRow dataRow in dataSet1.Tables["hph"].Rows)
						{
							DataRow newDataRow = myDataSet.Tables[0].NewRow();
							newDataRow["poreceiptno"] = " ";
							newDataRow["pono"] = dataRow["pono"];
							newDataRow["vendorno"] = dataRow["vendorno"];
							newDataRow["vendorname"] = dataRow["vendorname"];
							newDataRow["createdate"] = System.DateTime.Today;
							newDataRow["totalamt"] = dataRow["totalamt"];
							myDataSet.Tables[0].Rows.Add(newDataRow);
						}

						DataSet myDataSetDetail = myDataService.GetEntityExWhere("poreceiptdetail", 1000, "cn", "where poreceiptno is null");
						//可入库的总数量
						int totalQty = 0;
						// Each hpo line becomes a receipt line for its open quantity, qty minus
						// receiveqty; e.g. qty 10 with 4 received gives receiveqty 6, and price
						// 2.5 gives receiveamount 15.
						foreach(DataRow dataRow in dataSet1.Tables["hpo"].Rows)
						{
							DataRow newDataRow = myDataSetDetail.Tables[0].NewRow();
							newDataRow["poreceiptno"] = " ";
							newDataRow["hpoid"] = dataRow["id"];
							newDataRow["item"] = dataRow["item"];
							newDataRow["itemdesc"] = dataRow["itemdesc"];
							newDataRow["price"] = dataRow["price"];
							newDataRow["receiveqty"] = Convert.ToInt32(dataRow["qty"]) - Convert.ToInt32(dataRow["receiveqty"]);
							newDataRow["receiveamount"] = Convert.ToDecimal(dataRow["price"]) * (Convert.ToInt32(dataRow["qty"]) - Convert.ToInt32(dataRow["receiveqty"]));
							myDataSetDetail.Tables[0].Rows.Add(newDataRow);
							// The total adds every line's open quantity, so lines received beyond
							// their order quantity subtract from it.
							totalQty = totalQty + Convert.ToInt32(newDataRow["receiveqty"].ToString());
						}
						// When nothing is left to receive, the method stops before anything is put
						// in session.
						if(!(totalQty > 0))
						{
							ButtonArray1.MessageBox("该采购订单已没有可以入库的数量！");
							return;
						}
						// The receiveqty column of the new detail table is tagged with an
						// "operator" extended property of ">"; this code only sets it.
						myDataSetDetail.Tables[0].Columns["receiveqty"].ExtendedProperties.Add("operator", ">");

						// Merging puts header and detail tables into one DataSet, handed over
						// through session "tmpdataset" before GotoChild opens poreceipt in "mod"
						// mode with no key.
						myDataSet.Merge(myDataSetDetail);
						this.Page.Session.Add("tmpdataset",myDataSet);

						string targetobjecttype="poreceipt";
						ButtonArray1.GotoChild(ParentObjUrl, targetobjecttype, null, "mod", null);
					}
					break;
				}
				case "1001":
				{
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						StdEntity oStdEntity;
						oStdEntity =(StdEntity) this.Parent.Parent;

						// A confirmed receipt is never validated or saved; only the message is
						// shown.
						if(ButtonArray1.GetConfirmFlag(dataSet1)==1)
						{
							MessageBox("单据已经确认，不能修改！");
						}
						else
						{
							//判断该采购入库单的出厂编号是否正确
							bool reFlag = false;

							MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();
							// The CurrentRows view leaves deleted detail rows out of the checks.
							DataView dataViewReceive = new DataView(dataSet1.Tables["receivedt"],"","",System.Data.DataViewRowState.CurrentRows);
							foreach(System.Data.DataRowView rowView in dataViewReceive)
							{
								// A DBNull outno passes this test, but its ToString is "", so it
								// goes to the empty-number branch below.
								if(rowView["outno"] != null)
								{
									if(rowView["outno"].ToString().Trim() != "")
									{

										String inWhs = rowView["warehouseno"].ToString().Trim();
										// Factory numbers are allowed only on warehouse "03"
										// lines, and the else branch below requires them there: a
										// filled outno elsewhere, or an empty one on "03", stops
										// the save.
										if(inWhs != "03")
										{
											//不是总成就不能填写出厂编号
											MessageBox("不是总成，不能填写出厂编号!");
											reFlag = true;
											break;
										}
										//出厂编号的个数和数量必须相同
										if(!OutNoCheck(rowView["outno"].ToString().Trim(),System.Convert.ToInt16(System.Convert.ToDecimal(rowView["qty"].ToString()))))
										{
											//出厂编号的个数和数量不同退出循环
											reFlag = true;
											// Reached when OutNoCheck rejects the list. The line
											// qty goes decimal to Int16, so "3.00" becomes 3 and
											// "5-6,9", which counts three numbers, passes.
											break;
										}
										//出厂编号是否已经存在
										string returnValue = myDataService.ExecuteScalar("select count(*) from machinerecord where item='" + SqlQuote(rowView["item"].ToString().Trim()) + "' and outno in (" + OutNoExpand(rowView["outno"].ToString().Trim())[1] + ")",1000);
										// The count query above checks machinerecord for this
										// item. OutNoExpand's second element puts the already
										// checked list into IN, e.g. "5,6,9". Any count other than
										// "0" means one of the numbers is already recorded.
										if(returnValue != "0")
										{
											MessageBox("出厂编号中存在已经入库的编号!");
											reFlag = true;
											break;
										}
									}
									else
									{
										// Warehouse "03" lines must carry factory numbers.
										if(rowView["warehouseno"].ToString().Trim() == "03")
										{
											MessageBox("总成无编号!");
											reFlag = true;
											break;
										}
									}
								}
							}
							if(reFlag)
								return;

							//正常的保存操作
							if(ButtonArray1.SaveObj(dataSet1)==0)
								return;
							// After a successful save, the key is read from row 0 of the session
							// "head" table, using the session "parentrelationcolumn" column.
							// GotoChild then reopens the session "objectname" object in "Mod" mode
							// on that key.
							string pkvalue=dataSet1.Tables[this.Page.Session["head"].ToString().Trim()].Rows[0][this.Page.Session["parentrelationcolumn"].ToString().Trim()].ToString().Trim();
							string objname=this.Page.Session["objectname"].ToString().Trim();
							if (objname!=null )
							{
								ButtonArray1.GotoChild(ParentObjUrl, objname, pkvalue, "Mod",null);
							}
						}
					}
					break;
				}
				case "1002":
				{
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						StdEntity oStdEntity;
						oStdEntity =(StdEntity) this.Parent.Parent;

						if(ButtonArray1.GetConfirmFlag(dataSet1)==1)
						{
							MessageBox("单据已经确认，不能修改！");
						}
						else
						{
							//判断该出库单的出厂编号是否正确
							bool reFlag = false;

							MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();
							// The issue save repeats the receipt checks on issuedt: same warehouse
							// rule, same count check through OutNoCheck.
							DataView dataViewIssue = new DataView(dataSet1.Tables["issuedt"],"","",System.Data.DataViewRowState.CurrentRows);
							foreach(System.Data.DataRowView rowView in dataViewIssue)
							{
								if(rowView["outno"] != null)
								{
									if(rowView["outno"].ToString().Trim() != "")
									{

										String inWhs = rowView["warehouseno"].ToString().Trim();
										if(inWhs != "03")
										{
											//不是总成就不能填写出厂编号
											MessageBox("不是总成，不能填写出厂编号!");
											reFlag = true;
											break;
										}
										//出厂编号的个数和数量必须相同
										if(!OutNoCheck(rowView["outno"].ToString().Trim(),System.Convert.ToInt16(System.Convert.ToDecimal(rowView["qty"].ToString()))))
										{
											//出厂编号的个数和数量不同退出循环
											reFlag = true;
											break;
										}
										//出厂编号是否已经销售
										string returnValue = myDataService.ExecuteScalar("select count(*) from machinerecord where (outdate is not null or outdate<>'') and item='" + SqlQuote(rowView["item"].ToString().Trim()) + "' and outno in (" + OutNoExpand(rowView["outno"].ToString().Trim())[1] + ")",1000);
										// Unlike the receipt case, this count only includes
										// machinerecord rows that already have an outdate, so only
										// numbers recorded as sold block the issue.
										if(returnValue != "0")
										{
											MessageBox("出厂编号中存在已经销售的编号!");
											reFlag = true;
											break;
										}
									}
									else
									{
										if(rowView["warehouseno"].ToString().Trim() == "03")
										{
											MessageBox("总成无编号!");
											reFlag = true;
											break;
										}
									}
								}
							}
							if(reFlag)
								return;

							//正常的保存操作
							if(ButtonArray1.SaveObj(dataSet1)==0)
								return;
							// Same reload after saving as in case 1001.
							string pkvalue=dataSet1.Tables[this.Page.Session["head"].ToString().Trim()].Rows[0][this.Page.Session["parentrelationcolumn"].ToString().Trim()].ToString().Trim();
							string objname=this.Page.Session["objectname"].ToString().Trim();
							if (objname!=null )
							{
								ButtonArray1.GotoChild(ParentObjUrl, objname, pkvalue, "Mod",null);
							}
						}
					}
					break;
				}
				case "1003":
				{
					//随机打印
					MagicControls.localhost.DataService myDataAccess=new MagicControls.localhost.DataService();
					// pmtflag is the sum of cfmprtflag over the objser rows for this object. Only
					// a result of exactly "1" turns on the confirm-before-print check; two rows
					// each set to 1 give "2" and skip it.
					string pmtflag=myDataAccess.ExecuteScalar("select sum(cfmprtflag) from objser where objectcode='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim()) + "'",1000);

					// Printing reads the saved state, so any pending change in the DataSet blocks
					// it.
					if(dataSet1.HasChanges())
					{
						MessageBox("请保存后打印！");
					}
					else
					{
						
						if(pmtflag=="1")
						{
							if(this.Page.Session["head"]!=null)
							{
								//单据确认后，方可打印
								if(dataSet1.Tables[this.Page.Session["head"].ToString()].Columns.Contains("confirmflag"))
								{
									// The confirm check applies only when the head table has a
									// confirmflag column, and it looks at row 0 alone.
									if(dataSet1.Tables[this.Page.Session["head"].ToString()].Rows[0]["confirmflag"].ToString()!="1")
									{
										MessageBox("确认后方可打印！");
										return;
									}
								}
							}
						}
						//传入参数，设打印宽度
						string printUrl= BuildXml(780, dataSet1,ButtonArray1);
						if (printUrl != null)
						{
							ButtonArray1.OpenPrintDialog("print.aspx?url=" + printUrl);
						}
						else
						{
							MessageBox("失败！");
						}
					}

					break;
				}
				case "1004":
				{
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						// The part code is the "text" property of column item1, read through
						// GetProperty; the inquiry inputs come from column properties, not from
						// row data.
						string PrtCode =(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["item1"],"text");
						if (PrtCode==null || PrtCode=="")
						{
							MessageBox("请先选零件！");
							return;
						}
						else
						{
							#region 根据库存自动生成备料模拟表
							//1、定义转入栏位:a711simulationinquiry  选择的料号 和套数
							//2、定义转出栏位:a711simulation
							
							MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();

							//取得库存可满足的最小套数
							string sqlFind = "select min(ts) mints from (select bprod,item,itemdesc,drawno,busage,ISNULL(fmin,0) fmin,ISNULL(fqty,0) fqty,ISNULL(fqty,0)/busage ts from (select bprod,bchld,busage from mbm where bprod='" + SqlQuote(PrtCode) + "' and busage>0) a  left outer join fonhand b on item=bchld) a";
							// Finds how many sets of PrtCode stock can build: the minimum over its
							// components of fqty/busage. E.g. usage 2 with stock 9 gives 4.5,
							// usage 1 with stock 3 gives 3, so the result is 3. A component with
							// no fonhand row counts as 0, and busage>0 keeps the division defined.
							string SetQty = myDataService.ExecuteScalar(sqlFind,1000);
							// A negative minimum is clamped to "0".
							if(System.Convert.ToDecimal(SetQty) < 0)
							{
								SetQty = "0";
							}
							// The set count is floored and shown in fqty1 as a whole number, e.g.
							// 4.5 shows as "4".
							ButtonArray1.SetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["fqty1"],"text",System.Convert.ToString(System.Convert.ToInt16(Math.Floor(System.Convert.ToDecimal(SetQty)))));
							// Qty keeps the unfloored value, so the shortage query multiplies
							// usage by 4.5 in the example while the screen shows 4.
							string Qty = SetQty;

							// For each component, required is busage*Qty; excess (afqty) is stock
							// minus required and fshort is required minus stock. Only rows with
							// afqty<=fmin are kept, joined to item for the description and drawing
							// number. E.g. usage 2, Qty 3, stock 9, fmin 5: required 6, excess 3,
							// short -3, kept since 3<=5.
							sqlFind="select ' ' nouse,item,itemdesc,itemsize drawno,fmin,fqty,onhand,shortqty fshort,afqty excess from ";
							sqlFind+="(select e.bprod,e.bchld,e.fqty,e.fmin,e.afqty,e.onhand,e.shortqty from ";
							sqlFind+="(select a.bprod,a.bchld,ISNULL(fqty,0) fqty,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty afqty,ISNULL(onhand,0) onhand,qty-ISNULL(fqty,0) shortqty  from ";
							sqlFind+="(select bprod,bchld,busage*" + Qty + " qty from mbm where bprod='" + SqlQuote(PrtCode) + "') a  left outer join fonhand b on item=bchld) e ";
							sqlFind+=")  g,item h where g.bchld=h.item and afqty<=fmin ";

							DataSet dsFind = myDataService.ExecuteQuery(sqlFind,1000);
							// Old simulation rows are cleared first. Each result row is copied
							// column by column by name, so every a711simulation column must exist
							// in the query result or the copy throws.
							dataSet1.Tables["a711simulation"].Rows.Clear();
							foreach(DataRow dataRow1 in dsFind.Tables[0].Rows)
							{
								System.Data.DataRow newDataRow = dataSet1.Tables["a711simulation"].NewRow();
								foreach(System.Data.DataColumn myColumn in dataSet1.Tables["a711simulation"].Columns)
								{
									newDataRow[myColumn.ColumnName] = dataRow1[myColumn.ColumnName];
								}
								dataSet1.Tables["a711simulation"].Rows.Add(newDataRow);
							}
							// RefreshAction runs after the table is refilled.
							ButtonArray1.RefreshAction();

							#endregion
						}
					}
					break;
				}
				case "1005":
				{
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						string PrtCode =(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["item1"],"text");
						
						// Here the set count is the user's fqty1 entry instead of a stock-based
						// minimum.
						string Qty =(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["fqty1"],"text");
						if (PrtCode==null || PrtCode=="")
						{
							MessageBox("请先选零件！");
							return;
						}
						if (Qty==null || Qty=="")
						{
							MessageBox("请先录入套数！");
							return;
						}
						else
						{
							#region 根据录入套数生成备料模拟表
							//1、定义转入栏位:a711simulationinquiry  选择的料号 和套数
							//2、定义转出栏位:a711simulation

							MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();
							
							string sqlFind="select ' ' nouse,item,itemdesc,itemsize drawno,fmin,fqty,shortqty fshort,onhand,afqty excess from ";
							sqlFind+="(select e.bprod,e.bchld,e.fqty,e.fmin,e.afqty,e.onhand,e.shortqty from ";
							sqlFind+="(select a.bprod,a.bchld,ISNULL(fqty,0) fqty,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty afqty,ISNULL(onhand,0) onhand,qty-ISNULL(fqty,0) shortqty  from ";
							// SqlNumber turns a non-numeric fqty1 into NULL. busage*NULL is then
							// NULL, afqty<=fmin is never true, and the table ends up empty.
							sqlFind+="(select bprod,bchld,busage*" + SqlNumber(Qty) + " qty from mbm where bprod='" + SqlQuote(PrtCode) + "') a  left outer join fonhand b on item=bchld) e ";
							sqlFind+=")  g,item h where g.bchld=h.item and afqty<=fmin ";
							
							DataSet dsFind = myDataService.ExecuteQuery(sqlFind,1000);
							dataSet1.Tables["a711simulation"].Rows.Clear();
							foreach(DataRow dataRow1 in dsFind.Tables[0].Rows)
							{
								System.Data.DataRow newDataRow = dataSet1.Tables["a711simulation"].NewRow();
								foreach(System.Data.DataColumn myColumn in dataSet1.Tables["a711simulation"].Columns)
								{
									newDataRow[myColumn.ColumnName] = dataRow1[myColumn.ColumnName];
								}
								dataSet1.Tables["a711simulation"].Rows.Add(newDataRow);
							}
							ButtonArray1.RefreshAction();

							#endregion
						}
					}
					break;
				}
				case "1006":
				{
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						string PrtCode =(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["item1"],"text");
						string PrtCode2=(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["item2"],"text");
						string PrtCode3=(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["item3"],"text");
						string Qty =(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["fqty1"],"text");
						string Qty2=(string)ButtonArray1.GetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["fqty2"],"text");
						// Three parts and two quantities are required in this order; the first
						// missing one shows its own message and stops.
						if (PrtCode==null || PrtCode=="")
						{
							MessageBox("请先选零件一！");
							return;
						}
						else
						{
							if (PrtCode2==null || PrtCode2=="")
							{
								MessageBox("请先选零件二！");
								return;
							}
							else
							{
								if (PrtCode3==null || PrtCode3=="")
								{
									MessageBox("请先选零件三！");
									return;
								}
								else
								{
									if (Qty==null || Qty=="")
									{
										MessageBox("请先选数量一！");
										return;
									}
									else
									{
										if (Qty2==null || Qty2=="")
										{
											MessageBox("请先选数量二！");
											return;
										}
										else
										{
						#region 根据库存生成备料/返修能量输出表
						//1、定义转入栏位:a711simulationinquiry  选择的料号 和套数
						//2、定义转出栏位:a711simulation

						MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();

						//扣除零件一、零件二用量后，零件三可满足的最小套数
						string sqlFind="select min(ts) mints from ";
						// The chain below nests three steps. It subtracts part one's needs
						// (busage*Qty) from stock, then part two's needs (busage*Qty2) from that
						// remainder. A part-two component missing from part one's list starts from
						// 0. The result is min(remainder/busage) over part three's components.
						// E.g. stock 20, part-one use 2×3 leaves 14; part-two use 1×4 leaves 10;
						// part-three usage 2 gives 5 sets.
						sqlFind+="(select bprod,item,busage,ISNULL(fmin,0) fmin,ISNULL(fqty,0) fqty,ISNULL(fqty,0)/busage ts from ";
						sqlFind+="(select bprod,bchld,busage from mbm where bprod='" + SqlQuote(PrtCode3) + "' and busage>0) g  left outer join ";
						sqlFind+="(select e.bchld item,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty fqty from ";
						sqlFind+="(select bprod,bchld,busage*" + SqlNumber(Qty2) + " qty from mbm where bprod='" + SqlQuote(PrtCode2) + "') e  left outer join  ";
						sqlFind+="(select a.bchld item,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty fqty from ";
						sqlFind+="(select bprod,bchld,busage*" + SqlNumber(Qty) + " qty from mbm where bprod='" + SqlQuote(PrtCode) + "') a  left outer join fonhand b on item=bchld) d on item=bchld) f on item=bchld) h ";

						string SetQty = myDataService.ExecuteScalar(sqlFind,1000);
						if(System.Convert.ToDecimal(SetQty) < 0)
						{
							SetQty = "0";
						}
						// The floored set count for part three goes into fqty3, and its raw
						// clamped value drives the next query.
						ButtonArray1.SetProperty(dataSet1.Tables["a711simulationinquiry"].Columns["fqty3"],"text",System.Convert.ToString(System.Convert.ToInt16(Math.Floor(System.Convert.ToDecimal(SetQty)))));

						// The same remainder chain is used, with part three's needs at
						// busage*SetQty giving excess and shortage per part-three component. The
						// fmin test sits in the left join to fonhand instead of a WHERE clause, so
						// every part-three component is returned, and n.fqty is null where excess
						// is above fmin.
						sqlFind="select m.*,n.fqty from (select ' ' nouse,item,itemdesc,itemsize drawno,fmin,shortqty fshort,afqty excess from ";
						sqlFind+="(select e.bprod,e.bchld,e.fqty,e.fmin,e.afqty,e.shortqty from ";
						sqlFind+="(select a.bprod,a.bchld,ISNULL(fqty,0) fqty,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty afqty,qty-ISNULL(fqty,0) shortqty  from ";
						sqlFind += "(select bprod,bchld,busage*" + SetQty + " qty from mbm where bprod='" + SqlQuote(PrtCode3) + "') a  left outer join ";
						sqlFind+="(select x.item,x.fmin,x.fqty,z.itemdesc,z.itemsize drawno from ";
						sqlFind+="(select y.bchld item,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty fqty from ";
						sqlFind+="(select bprod,bchld,busage*" + SqlNumber(Qty2) + " qty from mbm where bprod='" + SqlQuote(PrtCode2) + "') y  left outer join  ";
						sqlFind+="(select w.bchld item,ISNULL(fmin,0) fmin,ISNULL(fqty,0)-qty fqty from ";
						sqlFind += "(select bprod,bchld,busage*" + SqlNumber(Qty) + " qty from mbm where bprod='" + SqlQuote(PrtCode) + "') w  left outer join ";
						sqlFind+="fonhand v on item=bchld) u on item=bchld) x,item z where x.item=z.item ";
						sqlFind+="   ) b on item=bchld) e ";
						sqlFind+=")  g,item h where g.bchld=h.item) m left  outer join fonhand n on  m.item=n.item and excess<=n.fmin";
						
						DataSet dsFind = myDataService.ExecuteQuery(sqlFind,1000);
						// Same clear-and-copy into a711simulation as in case 1004.
						dataSet1.Tables["a711simulation"].Rows.Clear();
						foreach(DataRow dataRow1 in dsFind.Tables[0].Rows)
						{
							System.Data.DataRow newDataRow = dataSet1.Tables["a711simulation"].NewRow();
							foreach(System.Data.DataColumn myColumn in dataSet1.Tables["a711simulation"].Columns)
							{
								newDataRow[myColumn.ColumnName] = dataRow1[myColumn.ColumnName];
							}
							dataSet1.Tables["a711simulation"].Rows.Add(newDataRow);
						}
						ButtonArray1.RefreshAction();
						#endregion
										}
									}

								}
							}
						}
					}
					break;
				}
				case "1007":
				{
						#region 采购入库单确认
						// A document already confirmed cannot be confirmed again.
						if(ButtonArray1.GetConfirmFlag(dataSet1)==1)
						{
							MessageBox("已经为确认状态，不能再次确认！");
							return;
						}
						//取出入库日期
						string receiveDate = (string)ButtonArray1.GetProperty(dataSet1.Tables["receive"].Columns["receivedate"],"text");
			
						if (receiveDate==null || receiveDate=="")
						{
							MessageBox("入库日期不能为空！");
							return;
						}

						// Copying the date into row 0 makes it a pending change, so the save below
						// writes it before the flag is set.
						dataSet1.Tables["receive"].Rows[0]["receivedate"] = receiveDate;
						if(dataSet1.HasChanges())
						{
							if(ButtonArray1.SaveObjEx(dataSet1)==0)
							{
								MessageBox("确认失败！请稍后再试！");
								return;
							}
						}
						// The confirm flag is set only after any save succeeds; a result of zero
						// or less is a failure.
						int iRetFlag = ButtonArray1.UpdConfirmFlag(dataSet1,1);
			
						if(iRetFlag<=0)
						{
							MessageBox("确认失败！请稍后再试！");
							return;
						}
						MessageBox("单据确认成功！");
						// On success the page returns to ParentObjUrl.
						ButtonArray1.ReturnParent(ParentObjUrl);
						return;
						#endregion
				}
			
				//按transcode=‘1008’出库单确认
				case "1008":
				{
						#region 出库单确认
						// Same confirm sequence as 1007, applied to the issue table and its
						// issuedate.
						if(ButtonArray1.GetConfirmFlag(dataSet1)==1)
						{
							MessageBox("已经为确认状态，不能再次确认！");
							return;
						}
						//取出出库日期
						string receiveDate = (string)ButtonArray1.GetProperty(dataSet1.Tables["issue"].Columns["issuedate"],"text");
			
						if (receiveDate==null || receiveDate=="")
						{
							MessageBox("出库日期不能为空！");
							return;
						}

						dataSet1.Tables["issue"].Rows[0]["issuedate"] = receiveDate;
						if(dataSet1.HasChanges())
						{
							if(ButtonArray1.SaveObjEx(dataSet1)==0)
							{
								MessageBox("确认失败！请稍后再试！");
								return;
							}
						}
						int iRetFlag = ButtonArray1.UpdConfirmFlag(dataSet1,1);
			
						if(iRetFlag<=0)
						{
							MessageBox("确认失败！请稍后再试！");
							return;
						}
						MessageBox("单据确认成功！");
						ButtonArray1.ReturnParent(ParentObjUrl);
						return;
						#endregion
					}
				case "1100":
				{
					//工单入库
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						// A finishflag other than 0 means the work order is closed and cannot
						// receive stock.
						if(ButtonArray1.GetConfirmFlag(dataSet1,"finishflag")!=0)
						{
							MessageBox("工单已经关闭，不能再入库！");
							return;
						}

						// Stock is posted only when thisqty has a text value; without one, the
						// case skips to the return-to-parent step at the end.
						if(dataSet1.Tables["fso"].Columns["thisqty"].ExtendedProperties["text"]!=null)
						{
							//本次入库数量
							decimal thisQty=0;
							try
							{
								// Any parse failure of the entered quantity is reported as a
								// non-number.
								thisQty=System.Convert.ToDecimal(dataSet1.Tables["fso"].Columns["thisqty"].ExtendedProperties["text"].ToString().Trim());
							}
							catch
							{
								MessageBox("本次入库数量请使用数字！");
								return;
							}

							if(thisQty<=0)
							{
								MessageBox("本次入库数量不能为零或负数！");
								return;
							}

							// sono and id come from row 0 of fso; product, warehouse and lot come
							// from column text properties. Convert.ToString turns a missing lot
							// property into "".
							string sono=dataSet1.Tables["fso"].Rows[0]["sono"].ToString().Trim();
							string sprod=dataSet1.Tables["fso"].Columns["sprod"].ExtendedProperties["text"].ToString().Trim();
							string swhs=dataSet1.Tables["fso"].Columns["swhs"].ExtendedProperties["text"].ToString().Trim();
							string lotno=System.Convert.ToString(dataSet1.Tables["fso"].Columns["lotno"].ExtendedProperties["text"]);
							string detailId=dataSet1.Tables["fso"].Rows[0]["id"].ToString();

							MagicControls.localhost.DataService myDataService = new MagicControls.localhost.DataService();

							//取得当前库存，没有库存记录时先建立
							string onhand=myDataService.ExecuteScalar("select qty+tqty from iwi where  warehouseno='" + SqlQuote(swhs) + "' and wprod='" + SqlQuote(sprod) + "'",1000);
							if(onhand==null)
							{
								string insertSql="insert into iwi(warehouseno,wprod,qty,tqty,aqty) values ('" + SqlQuote(swhs) + "','" + SqlQuote(sprod) + "',0,0,0)";
								myDataService.ExecuteNonQuery(insertSql,1000);
							}

							//配置了序列号录入时，序列号数量必须等于本次入库数量
							string MasterTabCol=myDataService.ExecuteScalar("select mastercol from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"' and mastertab= 'fso'",1000);
							if(MasterTabCol!=null && MasterTabCol!="")
							{
								decimal serialCount=System.Convert.ToDecimal(myDataService.ExecuteScalar("select count(*) from serialno where detailid='" + SqlQuote(detailId) + "' and mastertab='fso'",1000));
								if(serialCount!=thisQty)
								{
									MessageBox("序列号数量不等于本次入库数量，无法入库！");
									myDataService.Dispose();
									return;
								}
							}

							// newOnhand is the balance recorded on the ith row, e.g. on-hand 12
							// plus 5 received gives 17.
							decimal newOnhand=thisQty+System.Convert.ToDecimal(onhand);

							// The three statements run in one TransactionNonQuery call: raise
							// fso.fqty, insert an "R" ith transaction line, and raise iwi.tqty
							// (plus ili for lot items).
							string[] sqls=new string[3];
							sqls[0]="update fso set fqty=fqty+" + thisQty + " where sono='" + SqlQuote(sono) + "'";
							sqls[1]="insert into ith(tprod,ttype,tres,ttdte,tqty,twhs,tref,thline,thuser,createdate,confirmflag,ext5,onhand) values ('" + SqlQuote(sprod) + "','R','01',getdate()," + thisQty + ",'" + SqlQuote(swhs) + "','" + SqlQuote(sono) + "','" + SqlQuote(detailId) + "','" + SqlQuote(this.Page.Session["user"].ToString().Trim()) + "',getdate(),1,'" + SqlQuote(lotno) + "'," + newOnhand + ")";
							string updateIwi="update iwi set tqty=tqty+" + thisQty + " where  warehouseno='" + SqlQuote(swhs) + "' and wprod='" + SqlQuote(sprod) + "'";

							// Only lotflag "0" skips lot handling; any other value treats the
							// product as lot-managed and requires a lot number.
							if(myDataService.ExecuteScalar("select lotflag from item where item='" + SqlQuote(sprod) + "'",1000).Trim()=="0")
							{
								sqls[2]=updateIwi;
							}
							else
							{
								//批次管理料号
								if(lotno.Trim()=="")
								{
									MessageBox("批次管理料号" + sprod + "本次入库批号栏位不得为空!");
									return;
								}
								// When this lot has no ili row yet, an empty row is inserted
								// before the update in the same batch text; either way sqls[2]
								// holds the iwi update followed by the ili work.
								string lotCount=myDataService.ExecuteScalar("select count(*) from ili where wprod='" + SqlQuote(sprod) + "' and warehouseno='" + SqlQuote(swhs) + "' and lotno='" + SqlQuote(lotno) + "'",1000);
								if(lotCount=="0")
								{
									sqls[2]=updateIwi;
									sqls[2]=sqls[2] + "  insert into ili(warehouseno,wprod,lotno,qty,tqty,tref) values ('" + SqlQuote(swhs) + "','" + SqlQuote(sprod) + "','" + SqlQuote(lotno) + "',0,0,'" + SqlQuote(sono) + "') update ili set tqty=tqty+" + thisQty + " where  warehouseno='" + SqlQuote(swhs) + "' and wprod='" + SqlQuote(sprod) + "' and lotno='" + SqlQuote(lotno) + "'";
								}
								else
								{
									sqls[2]=updateIwi;
									sqls[2]=sqls[2] + " update ili set tqty=tqty+" + thisQty + " where  warehouseno='" + SqlQuote(swhs) + "' and wprod='" + SqlQuote(sprod) + "' and lotno='" + SqlQuote(lotno) + "'";
								}
							}

							// TransactionNonQuery returns "ok" on success; any other text is shown
							// to the user as the message.
							string result=myDataService.TransactionNonQuery(sqls,1000);
							if(result!="ok")
							{
								MessageBox(result);
								return;
							}
							myDataService.Dispose();
							MessageBox("入库数量" + thisQty.ToString().Trim());
						}

						// The return target comes from the DataSet's "ParentObjUrl" extended
						// property, and is null when that property is absent.
						string parentUrl;
						if(dataSet1.ExtendedProperties["ParentObjUrl"]!=null)
						{
							parentUrl=dataSet1.ExtendedProperties["ParentObjUrl"].ToString().Trim();
						}
						else
						{
							parentUrl=null;
						}
						ButtonArray1.ReturnParent(parentUrl);
					}
					break;
				}

				case "1101":
				{
					//序列号录入
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						StdEntity dg=(StdEntity) this.Parent.Parent;

						MagicControls.localhost.DataService myDataAccess=null;
						myDataAccess = new MagicControls.localhost.DataService();

						string MasterTab;
						string MasterTabCol;
						// imeimenu rows are keyed by session menuid and objectname. mastercol and
						// mastertab must both be non-empty, or the case stops with a configuration
						// error.
						MasterTabCol=myDataAccess.ExecuteScalar("select mastercol from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"'",1000);
						MasterTab=myDataAccess.ExecuteScalar("select mastertab from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"'",1000);
						if (MasterTabCol==null ||
							MasterTabCol=="" ||
							MasterTab==null ||
							MasterTab=="")
						{
							MessageBox("错误！本页面没有配置序列号录入要求或者配置不正确，请联系系统管理员！");
							myDataAccess.Dispose();
							return;
						}
						
						string ispmt;
						// judgeflag, when set, names the column GetConfirmFlag checks; a confirmed
						// document cannot take serial changes.
						ispmt=myDataAccess.ExecuteScalar("select judgeflag from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"' and mastertab= '" + SqlQuote(MasterTab) + "'",1000);

						if (ispmt!=null && ispmt!="")
						{
							if (ButtonArray1.GetConfirmFlag(dataSet1,ispmt)==1)
							{
								MessageBox("单据已经确认，不能修改明细！");
								return;
							}
						}

						//找到当前表格中选中的行
						int iRowNum;
						// The grid's selected row is used only for entity type 1 when the grid
						// shows the master table, and -1 (no selection) returns silently; in all
						// other cases row 0 is used.
						if (dg.EntityType==1)
						{
							if(dg.GridTable==MasterTab)
							{
								iRowNum = ButtonArray1.GetSelectRowNum(dg);
								if (iRowNum==-1)
								{
									return;
								}
							}
							else
							{
								iRowNum=0;
							}
						}
						else
						{
							iRowNum=0;
						}

						string problemflag="";

						//根据界面设置sort_expersn排序达到iRowNum定位的目的
						DataView myDataView = new DataView(dataSet1.Tables[MasterTab]);
						string sort_expersn="";
						if (dataSet1.Tables[MasterTab].ExtendedProperties["SortExpression"]!=null)
						{
							sort_expersn=dataSet1.Tables[MasterTab].ExtendedProperties["SortExpression"].ToString();
						}
						// Sorting the view by the table's SortExpression makes iRowNum index rows
						// in that same order.
						myDataView.Sort=sort_expersn;

						DataRow myDataRow = myDataView[iRowNum].Row;

						DataRow dataRow=myDataRow;
						// Any exception in the lookups below, such as a configured column name
						// missing from the row, ends with the same configuration error.
						try
						{
							//validflag_gcol 查找需要序列号录入的料号栏位
							string validflag_gcol=myDataAccess.ExecuteScalar("select partcol from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"' and mastertab= '" + SqlQuote(MasterTab) + "'",1000);

							//判断料号是否在需要序列号分类里面
							problemflag=myDataAccess.ExecuteScalar("select item from item where item='" + SqlQuote(dataRow[validflag_gcol].ToString().Trim()) + "' and iclas in (select iclas from iclas where imeiflag=1)",1000);
							// The part must belong to an item class with imeiflag=1.
							if (problemflag==null  || problemflag=="")
							{
								MessageBox("本料号不属于必须录入序列号的分类，请检查料号分类是否正确！");
								myDataAccess.Dispose();
								return;
							}

							string rId=myDataAccess.ExecuteScalar("select idcol from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"' and mastertab= '" + SqlQuote(MasterTab) + "'",1000);
							string rWhs=myDataAccess.ExecuteScalar("select whscol from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"' and mastertab= '" + SqlQuote(MasterTab) + "'",1000);
							string rValidFlag=myDataAccess.ExecuteScalar("select inoutflag from imeimenu where menuid='"+SqlQuote(this.Page.Session["menuid"].ToString().Trim())+"' and masterobj='"+SqlQuote(this.Page.Session["objectname"].ToString().Trim())+"' and mastertab= '" + SqlQuote(MasterTab) + "'",1000);

							string theId=dataRow[rId].ToString().Trim();//单据明细编号

							//取得需要录入的数量
							string num;
							// The count to enter comes from the row when the grid is the master
							// table, otherwise from the column's text property; decimal to int,
							// e.g. "3.00" gives 3.
							if (MasterTab==dg.GridTable)
							{
								num=Convert.ToString(Convert.ToInt32(Convert.ToDecimal(dataRow[MasterTabCol].ToString().Trim())));
							}
							else
							{
								num=Convert.ToString (Convert.ToInt32 (Convert.ToDecimal (dataSet1.Tables[MasterTab].Columns[MasterTabCol].ExtendedProperties["text"])));
							}

							string part=dataRow[validflag_gcol].ToString().Trim();
							string whs=dataRow[rWhs].ToString().Trim();
							string stringserlen=myDataAccess.ExecuteScalar("select paravalue from para where parano='45'",1000);//取得参数设定的最大序列号长度

							//取当前料号的可用序列号
							DataSet dsSerial  = myDataAccess.ExecuteQuery("execute  getserialwithonhandlastin '" + SqlQuote(part) + "','" + SqlQuote(whs) + "'",1000);

							string availSerials = "";
							foreach( DataRow drow in dsSerial.Tables[0].Rows)
							{
								availSerials += drow["serialno"].ToString().Trim() + "-";
							}
							myDataAccess.Dispose();

							//跳转到序列号录入界面
							string script="<script language=javascript>window.showModelessDialog('SerialNoCard.aspx?id=" + this.Page.Server.UrlEncode(theId) 
								+ "&num=" + num 
								+ "&slen=" + stringserlen 
								+ "&inoutflag=" + rValidFlag 
								+ "&mastertab=" + MasterTab 
								+ "&part=" + this.Page.Server.UrlEncode(part) 
								+ "&whs=" + this.Page.Server.UrlEncode(whs) 
								+ "&serials=" + this.Page.Server.UrlEncode(availSerials)  
								+ "',window);</script>";
							// The modeless dialog script is written straight into the response and
							// gets every value above as a query parameter.
							this.Page.Response.Write(script);
						}
						catch
						{

							MessageBox("错误！本页面没有配置序列号录入要求或者配置不正确，请联系系统管理员！");
							myDataAccess.Dispose();
							return;
						}
					}

					break;
				}
				case "1102":
				{
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						//发料不允许超过发套数，跳转到发料单界面

						if(dataSet1.Tables[this.Page.Session["head"].ToString()].Columns["ext3"].ExtendedProperties["text"]==null)
						{
							MessageBox("请录入本次发料套数！");
							return;
						}
						else
						{
							if(dataSet1.Tables[this.Page.Session["head"].ToString()].Columns["ext3"].ExtendedProperties["text"].ToString().Trim()=="")
							{
								MessageBox("请录入本次发料套数！");
								return;
							}
						}

						MagicControls.localhost.DataService myDataAccess=null;	

						myDataAccess = new MagicControls.localhost.DataService();			
						string thisMono=dataSet1.Tables["fso"].Rows[0]["sono"].ToString().Trim();
						string sets=dataSet1.Tables[this.Page.Session["head"].ToString()].Columns["ext3"].ExtendedProperties["text"].ToString().Trim();
						// Parameter 44 is passed unquoted as the stored procedure's second
						// argument; the procedure returns "ok" when issuing may go ahead.
						string works=myDataAccess.ExecuteScalar("select paravalue from para where parano='44'",1000);
					
						//引用gettqtybysono确定能否发料
						string getResult=myDataAccess.ExecuteScalar("execute gettqtybysono '" + SqlQuote(thisMono) + "'," + works + "," + SqlNumber(sets),1000);
						if (getResult!="ok")
						{
							MessageBox(getResult);
							return;
						}

						// One soreceipt header row is built per fso row, stamped with today's date
						// and the session user.
						DataSet myDataSet = myDataAccess.GetEntityExWhere("soreceipt", 1000, "cn", "where soreceiptno is null");
						foreach(DataRow dataRow in dataSet1.Tables["fso"].Rows)
						{
							DataRow newDataRow = myDataSet.Tables[0].NewRow();
							newDataRow["soreceiptno"] = " ";
							newDataRow["sono"] = dataRow["sono"];
							newDataRow["sprod"] = dataRow["sprod"];
							newDataRow["createdate"] = System.DateTime.Today;
							newDataRow["createuser"] = this.Page.Session["user"].ToString().Trim();
							myDataSet.Tables[0].Rows.Add(newDataRow);
						}

						DataSet myDataSetDetail = myDataAccess.GetEntityExWhere("soreceiptdetail", 1000, "cn", "where soreceiptno is null");

					
						// Material lines are taken from fma sorted by warehouse, then product.
						DataView dataView = new DataView(dataSet1.Tables["fma"]);
						dataView.Sort = "mwhs,mprod";

						//取得基础套数
						string smastersets="0";
						// The base set count is sqty of the last fso row, or "0" when fso is
						// empty.
						foreach(DataRow dataRow in dataSet1.Tables["fso"].Rows)
						{
							smastersets = dataRow["sqty"].ToString();
						}

						foreach(System.Data.DataRowView dataRowView in dataView)
						{
							DataRow newDataRow = myDataSetDetail.Tables[0].NewRow();
							newDataRow["soreceiptno"] = " ";
							newDataRow["sono"] = dataRowView["sono"];
							newDataRow["fmaid"] = dataRowView["id"];
							newDataRow["mwhs"] = dataRowView["mwhs"];
							newDataRow["mprod"] = dataRowView["mprod"];
							newDataRow["mproddesc"] = dataRowView["mproddesc"];
							newDataRow["mprodsize"] = dataRowView["mprodsize"];
							// Each line issues its share for the requested sets: mqty / base sets
							// * sets, e.g. 40 / 10 * 3 = 12. A base of 0 throws
							// DivideByZeroException.
							newDataRow["issqty"] = Convert.ToDecimal (dataRowView["mqty"]) / Convert.ToDecimal (smastersets) * Convert.ToDecimal (sets);
							myDataSetDetail.Tables[0].Rows.Add(newDataRow);
						}

						// The header warehouse is copied from the first detail row, the lowest
						// mwhs after sorting; an empty fma table makes this index throw.
						myDataSet.Tables[0].Rows[0]["mwhs"] = myDataSetDetail.Tables[0].Rows[0]["mwhs"];

						// As in case 1000, the merged set goes to session "tmpdataset" and
						// soreceipt opens in "mod" mode.
						myDataSet.Merge(myDataSetDetail);
						
						this.Page.Session.Add("tmpdataset",myDataSet);

						string targetobjecttype="soreceipt";
						ButtonArray1.GotoChild(ParentObjUrl, targetobjecttype, null, "mod", null);

						}
					break;
				}
				case "1103":
				{
					//实物台账查询报表
					if(this.Parent.Parent.GetType().ToString()=="MagicControls.StdEntity")
					{
						// Both fromdate and todate text properties must be non-blank before the
						// report procedure runs.
						MagicControls.localhost.DataService myDataAccess=null;
						myDataAccess = new MagicControls.localhost.DataService();

						//查询日期
						if (
							dataSet1.Tables[this.Page.Session["head"].ToString().Trim()].Columns["fromdate"].ExtendedProperties["text"].ToString().Trim()!="" 
							&& dataSet1.Tables[this.Page.Session["head"].ToString().Trim()].Columns["todate"].ExtendedProperties["text"].ToString().Trim()!=""
							)
						{
							//查询日期合格

							string sfromdate=dataSet1.Tables[this.Page.Session["head"].ToString().Trim()].Columns["fromdate"].ExtendedProperties["text"].ToString().Trim();
							string stodate=dataSet1.Tables[this.Page.Session["head"].ToString().Trim()].Columns["todate"].ExtendedProperties["text"].ToString().Trim();
							// The date strings go to the stored procedure as quoted text,
							// unchanged.
							DataSet myDataSet = myDataAccess.ExecuteQuery("exec boutreceiptallreport '" + SqlQuote(sfromdate) + "','" + SqlQuote(stodate) + "'",1000);
							myDataAccess.Dispose();

							// Report columns get display titles, and the table is renamed
							// boutreceiptreport before being handed to boutreceiptreportmanager
							// through session.
							myDataSet.Tables[0].Columns["tprod"].ExtendedProperties["title"]="零件编号" ;
							myDataSet.Tables[0].Columns["tprodsize"].ExtendedProperties["title"]="零件图号" ;
							myDataSet.Tables[0].Columns["tproddesc"].ExtendedProperties["title"]="零件名称";
							myDataSet.Tables[0].Columns["iclasname"].ExtendedProperties["title"]="产品类型";
							myDataSet.Tables[0].Columns["tqty"].ExtendedProperties["title"]="数量" ;
							myDataSet.Tables[0].TableName="boutreceiptreport";


							//把查询结果传递给报表界面
							this.Page.Session.Add("tmpdataset",myDataSet);

							string targetobjecttype="boutreceiptreportmanager";
							ButtonArray1.GotoChild(ParentObjUrl, targetobjecttype, null, "mod", null);
						}
						else
						{
							MessageBox("请输入起止日期");
						}
					}
					break;
				}

				default:break;
			}
		}
		

		//out:出厂编号总数和对应的扩展出厂编号集合
		//例如 5-8,18 扩展为 5,6,7,8,18
		public string[] OutNoExpand(string outno)
		{
			// Returns { count, list } for a comma list, e.g. "5-8,18" gives { "5", "5,6,7,8,18" }.
			// Any bad token shows a message and returns null.
			int total_num=0;
			string blockno_expand="";

			string[] arr = outno.Split(',');
			for (int i = 0 ; i < arr.Length ; i++)
			{
				// A dash only counts as a range when it is after the first character, so "-5" is
				// parsed as the single number -5.
				if(arr[i].IndexOf("-")>0)
				{
					//是连续的

					//取起始位置
					string block1=arr[i].Substring(0,arr[i].IndexOf("-"));
					string block2=arr[i].Substring(arr[i].IndexOf("-")+1);
					try 
					{
						int bno1=System.Convert.ToInt32(block1);
						int bno2=System.Convert.ToInt32(block2);

						//bno1<bno2
						if (!(bno1<bno2))
						{
							// A range needs start below end; "8-8" and "9-5" are both refused.
							MessageBox("出厂编号中" + arr[i] + "的起始编号大于等于截至编号了，格式有错！");
							return null;
						}
						//限制最大连号数
						if (bno1+100<bno2)
						{
							// Up to 100 steps are allowed: "5-105" expands to 101 numbers, while
							// "5-106" is refused.
							MessageBox(block1 +"-" + block2 +"之间的单号超过100张，系统不允许！");
							return null;
						}

						//扩展编号
						for(int j=bno1;j<=bno2;j++)
						{
							blockno_expand=blockno_expand+j.ToString()+",";
							total_num=total_num+1;
						}
					}
					catch
					{
						MessageBox("出厂编号中含有非数字！");
						return null;
					}


				}
				else
				{
					//不是连续的
					try
					{
						// Convert.ToInt32 accepts surrounding spaces, so "5, 6" works, while an
						// empty token from "" or "5,,6" throws and is reported as a non-number.
						int bno=System.Convert.ToInt32(arr[i]);
						blockno_expand=blockno_expand+bno.ToString()+",";
						total_num=total_num+1;
					}
					catch
					{
						MessageBox("出厂编号中含有非数字！");
						return null;
					}

				}
			}

			//去除blockno_expand尾部逗号
			blockno_expand=blockno_expand.Substring(0,blockno_expand.Length-1);

			//返回值
			string[] ret=new string[2];
			// Reaching here means at least one number was appended, so cutting the final comma
			// always leaves a non-empty list.
			ret[0]=total_num.ToString();
			ret[1]=blockno_expand;
			return ret;
		}

		    //检查出厂编号格式，并核对出厂编号个数是否等于数量
		    public bool OutNoCheck(string outno,int num)
		    {
				// Applies the same token rules as OutNoExpand but only counts: "5-8,18" is 4 + 1 =
				// 5. It shows its own message on every false result, so callers only need to stop.
				string[] arr = outno.Split(',');

				int total_num=0;

				for (int i = 0 ; i < arr.Length ; i++)
				{
					if(arr[i].IndexOf("-")>0)
					{
						//是连续的
						string block1=arr[i].Substring(0,arr[i].IndexOf("-"));
						string block2=arr[i].Substring(arr[i].IndexOf("-")+1);

						try
						{
							int bno1=System.Convert.ToInt32(block1);
							int bno2=System.Convert.ToInt32(block2);

							//bno1<bno2
							if (!(bno1<bno2))
							{
								MessageBox("出厂编号中" + arr[i] + "的起始编号大于等于截至编号了，格式有错！");
								return false;
							}

							//限制最大连号数
							if (bno1+100<bno2)
							{
								MessageBox(block1 +"-" + block2 +"之间的单号超过100张，系统不允许！");
								return false;
							}

							//扩展编号
							total_num=total_num+bno2-bno1+1;

						}
						catch
						{
							MessageBox("出厂编号中含有非数字！");
							return false;
						}
					}
					else
					{
						//不是连续的
						try
						{
							int bno=System.Convert.ToInt32(arr[i]);
						}
						catch
						{
							MessageBox("出厂编号中含有非数字！");
							return false;
						}
						
						//扩展编号
						total_num=total_num+1;

					}
				}

				//对比
				if (total_num==num)
				{
					// Only an exact count match passes; e.g. "5-8" with num 5 fails.
					return true;
				}
				else
				{
					MessageBox("出厂编号个数和该明细的数据不一致！");
					return false;
				}

		    }

		    /// <summary>
		    /// Each call writes its own alert script into the response, so several calls in one
		    /// request give several alerts.
		    /// </summary>
		    public void MessageBox(string Message)
		    {
				//message中出现回车换行字符会使JavaScript失败
				string Messagetmp=Message.Replace("\n","").Replace("\r","").Replace("\\","\\\\").Replace("'","\\'").Replace("<","\\x3c");

				this.Page.Response.Write("<script language=javascript>alert('" +  Messagetmp + "');</script>");
		    }

		    /// <summary>
		    /// Doubles single quotes for use inside a SQL string literal, e.g. a'b becomes a''b;
		    /// null stays null, which concatenates as empty.
		    /// </summary>
		    private static string SqlQuote(string value)
		    {
				if (value == null)
				{
					return null;
				}
				return value.Replace("'", "''");
		    }

		    private static string SqlNumber(string value)
		    {
				decimal number;
				// Parses with the current culture but writes invariant digits; e.g. "2.50" stays
				// "2.50", and anything unparsable becomes the SQL literal NULL.
				if (decimal.TryParse(value, out number))
				{
					return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				return "NULL";
		    }

		    //根据单据主表生成对应的打印XML，返回打印地址
		    public string BuildXml(int reportwidth, DataSet dataSet1,MagicControls.ButtonArray ButtonArray1)
		    {
				string reportid=null;
				System.Xml.XmlDocument doc=new System.Xml.XmlDocument();

				// Only the receive and issue head tables have a layout; any other head leaves
				// reportid null and the method returns null.
				switch(this.Page.Session["head"].ToString())
				{
					case "receive":
					{
						//采购入库单界面
						reportid = BuildReceiveXml(doc,dataSet1,reportwidth,ButtonArray1);
						break;
					}
					case "issue":
					{
						//出库单界面
						reportid = BuildIssueXml(doc,dataSet1,reportwidth,ButtonArray1);
						break;
					}
				}
				if (reportid==null)
				{
					return null;
				}
				else
				{
					// The URL keeps the current request's path up to its last slash and appends
					// Xml.aspx with the report id, e.g. ".../app/page.aspx" becomes
					// ".../app/Xml.aspx?reportid=…".
					string url=this.Page.Request.Url.AbsoluteUri.Substring(0,this.Page.Request.Url.AbsoluteUri.LastIndexOf("/")) + "/Xml.aspx?reportid=" + reportid;
					return url;
				}
		    }

			public string BuildReceiveXml(System.Xml.XmlDocument doc,DataSet dataset,int reportwidth,MagicControls.ButtonArray ButtonArray1)
		    {
				//采购入库单打印：
				//按每页固定行数自动分页
				DataTable prttable_temp=dataset.Tables["receivedt"];

				// This service instance is used only for the final reportset insert.
				MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();

				//每页数据行数。
				string maxrowlines="13";

				//总页数
				string maxpages=Convert.ToString(Math.Max(1,(prttable_temp.Rows.Count+Convert.ToInt16(maxrowlines)-1)/Convert.ToInt16(maxrowlines))).Trim();

				//最大行数 
				string tdbreaknum=Convert.ToString (Convert.ToInt16(maxrowlines)*7+3).Trim();

				// maxpages is the ceiling of lines/13 with a minimum of 1: 27 lines give
				// (27+12)/13 = 3, and 0 lines give 1. tdbreaknum is 13*7+3 = 94.
				string tmprtcfg ="<root>"+
					"<pagesetting>"	+
					"<maxpages>" + maxpages+ "</maxpages>"+
					"<landscape>true</landscape>"+
					"<paperkind>711</paperkind>"+
					"<paperwidth>567</paperwidth>"+
					"<paperheight>823</paperheight>"+
					//打印边界去掉
					"<startx>0</startx>"+
					"<pageright>0</pageright>"+
					"<starty>0</starty>"+
					"<pagebottom>0</pagebottom>"+

					"<tdflag>1</tdflag>"	+
					"<tdbreaknum>" + tdbreaknum +"</tdbreaknum>"+
					"</pagesetting>"+
					"</root>";

				doc.LoadXml(tmprtcfg);
				System.Xml.XmlNode page = doc.CreateNode(System.Xml.XmlNodeType.Element, "reporttable","");
				System.Xml.XmlElement root = doc.DocumentElement;
				// Every page's text elements are appended to this single reporttable node.
				root.AppendChild(page);

				//每页开始的行
				int beginrow=0;	


				// Each page repeats the header: receipt number, a check mark placed by fromno, and
				// vendor name.
				for(int pageloop=1;pageloop<=Convert.ToInt16(maxpages);pageloop++)
				{
					//入库单号
					string h_receiveno=dataset.Tables["receive"].Rows[0]["receiveno"].ToString().Trim();
					ButtonArray1.BuildXmlText(doc,page,h_receiveno,"660","60","100","30","宋体","10","Black","true","false","false","left");

					//判断来源
					string h_fromno=dataset.Tables["receive"].Rows[0]["fromno"].ToString().Trim();
					string h_fromx="0";

					switch(h_fromno)
					{ 
						// fromno values ff006 to ff010 choose the check mark's x position; any
						// other value leaves it at x 0.
						case "ff006":
						{
							h_fromx="90";
							break;
						}
						case "ff007":
						{
							h_fromx="170";
							break;
						}
						case "ff008":
						{
							h_fromx="280";
							break;
						}
						case "ff009":
						{
							h_fromx="380";
							break;
						}
						case "ff010":
						{
							h_fromx="480";
							break;
						}
						
					}
					ButtonArray1.BuildXmlText(doc,page,"√",h_fromx,"100","100","30","宋体","10","Black","true","false","false","left");

					//供应商
					string h_vendorname=dataset.Tables["receive"].Rows[0]["vendorname"].ToString().Trim();
					ButtonArray1.BuildXmlText(doc,page,h_vendorname,"80","130","500","30","宋体","10","Black","true","false","false","left");

					string d_id_x="40";
					string d_item_x="80";
					string d_drawmo_x="280";
					string d_n_x = "470";
					string d_lcl_x="520";
					string d_nextop_x = "590";
					string d_typ_x="700";

					//明细的Y坐标
					string d_bc_y="180";

					// Rows start at beginrow with y reset to 180 on every page, and each row moves
					// y down 24. Page p stops after row index p*13-1, e.g. page 1 ends at row 12
					// (y 468) and page 2 starts at 13.
					for(int i=beginrow;i<prttable_temp.Rows.Count;i++)
					{
						DataRow myRow= prttable_temp.Rows[i];

						//序号
						string d_id=Convert.ToString (i + 1);
						// Line numbers run on across pages, since they come from the overall row
						// index.
						ButtonArray1.BuildXmlText(doc,page,d_id,d_id_x,d_bc_y,"40","30","宋体","10","Black","true","false","false","left");

						//图号
						string d_drawno=prttable_temp.Rows[i]["drawno"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_drawno,d_item_x,d_bc_y,"200","30","宋体","10","Black","true","false","false","left");

						//名称
						string d_itemdesc=prttable_temp.Rows[i]["itemdesc"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_itemdesc,d_drawmo_x,d_bc_y,"200","30","宋体","10","Black","true","false","false","left");

					
						//数量
						string qty=prttable_temp.Rows[i]["qty"].ToString().Trim();
						decimal decQty=Convert.ToDecimal(qty);
						// Convert.ToInt16 on a decimal rounds half to even, so 2.5 prints as 2 and
						// 3.5 as 4.
						int intQty= Convert.ToInt16(decQty);
						qty=Convert.ToString(intQty);

						ButtonArray1.BuildXmlText(doc,page,qty,d_n_x,d_bc_y,"50","30","宋体","10","Black","true","false","false","left");

						//仓库
						string d_lcl=prttable_temp.Rows[i]["warehousename"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_lcl,d_lcl_x,d_bc_y,"60","30","宋体","10","Black","true","false","false","left");

						//出厂编号
						string d_nextop=prttable_temp.Rows[i]["outno"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_nextop,d_nextop_x,d_bc_y,"100","30","宋体","10","Black","true","false","false","left");

						//备注
						string d_typ=prttable_temp.Rows[i]["memo"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_typ,d_typ_x,d_bc_y,"60","30","宋体","10","Black","true","false","false","left");

						//每一条打印后将Y坐标增加1行
						d_bc_y=Convert.ToString(Convert.ToInt16(d_bc_y)+24);

						if(i==(pageloop * Convert.ToInt16(maxrowlines)-1))
						{
							//重新设定页首行
							beginrow=i+1;
							//跳出内循环
							break;
						}

					}//end i for row

				}//end page

				//报表编号
				string reportid=ButtonArray1.GetObjNo("report");

				//将保存好的XML文件生成。
				System.IO.StringWriter writer=new System.IO.StringWriter();
				System.Xml.XmlTextWriter xmlWriter=new System.Xml.XmlTextWriter(writer);

				// The whole document, page settings and every text element, is written to a string
				// for storage.
				doc.WriteTo(xmlWriter); 

				//插入数据到报表库
				string reportdata=ButtonArray1.formaterowcol(writer.ToString());
				// Date and time parts are joined without zero padding, e.g. 9:05:03 becomes
				// "9:5:3".
				string reporttime=System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Day.ToString() + " " + System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + ":" + System.DateTime.Now.Second.ToString();
				// The stored XML is keyed by the report id from GetObjNo, with the session user as
				// owner; BuildXml points Xml.aspx at this id.
				string insertSql="insert into reportset(reportid,reportdata,reporttime,reportowner) values ('" + reportid + "','" + reportdata + "','" + reporttime + "','" + SqlQuote(this.Page.Session["user"].ToString()) + "')";

				myDataService.ExecuteNonQuery(insertSql,1000);

				myDataService.Dispose();
				return reportid;
		    }//end func



			/// <summary>
			/// Same layout and storage as BuildReceiveXml, but it reads issuedt and issue, prints
			/// issueno and customername, and places the warehouse column at x 530 instead of 520.
			/// </summary>
			public string BuildIssueXml(System.Xml.XmlDocument doc,DataSet dataset,int reportwidth,MagicControls.ButtonArray ButtonArray1)
			{
				//出库单打印：
				//按每页固定行数自动分页
				DataTable prttable_temp=dataset.Tables["issuedt"];

				MagicControls.localhost.DataService myDataService =  new  MagicControls.localhost.DataService();

				//每页数据行数。
				string maxrowlines="13";

				//总页数
				string maxpages=Convert.ToString(Math.Max(1,(prttable_temp.Rows.Count+Convert.ToInt16(maxrowlines)-1)/Convert.ToInt16(maxrowlines))).Trim();

				//最大行数 
				string tdbreaknum=Convert.ToString (Convert.ToInt16(maxrowlines)*7+3).Trim();

				string tmprtcfg ="<root>"+
					"<pagesetting>"	+
					"<maxpages>" + maxpages+ "</maxpages>"+
					"<landscape>true</landscape>"+
					"<paperkind>711</paperkind>"+
					"<paperwidth>567</paperwidth>"+
					"<paperheight>823</paperheight>"+
					//打印边界去掉
					"<startx>0</startx>"+
					"<pageright>0</pageright>"+
					"<starty>0</starty>"+
					"<pagebottom>0</pagebottom>"+

					"<tdflag>1</tdflag>"	+
					"<tdbreaknum>" + tdbreaknum +"</tdbreaknum>"+
					"</pagesetting>"+
					"</root>";

				doc.LoadXml(tmprtcfg);
				System.Xml.XmlNode page = doc.CreateNode(System.Xml.XmlNodeType.Element, "reporttable","");
				System.Xml.XmlElement root = doc.DocumentElement;
				root.AppendChild(page);

				//每页开始的行
				int beginrow=0;	


				for(int pageloop=1;pageloop<=Convert.ToInt16(maxpages);pageloop++)
				{
					//出库单号
					string h_receiveno=dataset.Tables["issue"].Rows[0]["issueno"].ToString().Trim();
					ButtonArray1.BuildXmlText(doc,page,h_receiveno,"660","60","100","30","宋体","10","Black","true","false","false","left");

					//判断去向
					string h_fromno=dataset.Tables["issue"].Rows[0]["tono"].ToString().Trim();
					string h_fromx="0";

					// tono values tf001 to tf007 choose the check mark's x position; any other
					// value leaves it at x 0.
					switch(h_fromno)
					{ 
						case "tf001":
						{
							h_fromx="90";
							break;
						}
						case "tf002":
						{
							h_fromx="170";
							break;
						}
						case "tf003":
						{
							h_fromx="280";
							break;
						}
						case "tf004":
						{
							h_fromx="380";
							break;
						}
						case "tf005":
						{
							h_fromx="480";
							break;
						}
						case "tf006":
						{
							h_fromx="590";
							break;
						}
						case "tf007":
						{
							h_fromx="700";
							break;
						}
						
					}
					ButtonArray1.BuildXmlText(doc,page,"√",h_fromx,"100","100","30","宋体","10","Black","true","false","false","left");

					//客户
					string h_vendorname=dataset.Tables["issue"].Rows[0]["customername"].ToString().Trim();
					ButtonArray1.BuildXmlText(doc,page,h_vendorname,"80","130","500","30","宋体","10","Black","true","false","false","left");

					string d_id_x="40";
					string d_item_x="80";
					string d_drawmo_x="280";
					string d_n_x = "470";
					string d_lcl_x="530";
					string d_nextop_x = "590";
					string d_typ_x="700";

					//明细的Y坐标
					string d_bc_y="180";

					// The same 13-lines-per-page loop as the receipt print, again restarting y at
					// 180 on each page.
					for(int i=beginrow;i<prttable_temp.Rows.Count;i++)
					{
						DataRow myRow= prttable_temp.Rows[i];

						//序号
						string d_id=Convert.ToString (i + 1);
						ButtonArray1.BuildXmlText(doc,page,d_id,d_id_x,d_bc_y,"40","30","宋体","10","Black","true","false","false","left");

						//图号
						string d_drawno=prttable_temp.Rows[i]["drawno"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_drawno,d_item_x,d_bc_y,"200","30","宋体","10","Black","true","false","false","left");

						//名称
						string d_itemdesc=prttable_temp.Rows[i]["itemdesc"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_itemdesc,d_drawmo_x,d_bc_y,"200","30","宋体","10","Black","true","false","false","left");

					
						//数量
						string qty=prttable_temp.Rows[i]["qty"].ToString().Trim();
						decimal decQty=Convert.ToDecimal(qty);
						int intQty= Convert.ToInt16(decQty);
						qty=Convert.ToString(intQty);

						ButtonArray1.BuildXmlText(doc,page,qty,d_n_x,d_bc_y,"50","30","宋体","10","Black","true","false","false","left");

						//仓库
						string d_lcl=prttable_temp.Rows[i]["warehousename"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_lcl,d_lcl_x,d_bc_y,"60","30","宋体","10","Black","true","false","false","left");

						//出厂编号
						string d_nextop=prttable_temp.Rows[i]["outno"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_nextop,d_nextop_x,d_bc_y,"100","30","宋体","10","Black","true","false","false","left");

						//备注
						string d_typ=prttable_temp.Rows[i]["memo"].ToString().Trim();
						ButtonArray1.BuildXmlText(doc,page,d_typ,d_typ_x,d_bc_y,"60","30","宋体","10","Black","true","false","false","left");

						//每一条打印后将Y坐标增加1行
						d_bc_y=Convert.ToString(Convert.ToInt16(d_bc_y)+24);

						if(i==(pageloop * Convert.ToInt16(maxrowlines)-1))
						{
							//重新设定页首行
							beginrow=i+1;
							//跳出内循环
							break;
						}

					}//end i for row

				}//end page

				//报表编号
				string reportid=ButtonArray1.GetObjNo("report");

				//将保存好的XML文件生成。
				System.IO.StringWriter writer=new System.IO.StringWriter();
				System.Xml.XmlTextWriter xmlWriter=new System.Xml.XmlTextWriter(writer);

				doc.WriteTo(xmlWriter);

				//插入数据到报表库
				string reportdata=ButtonArray1.formaterowcol(writer.ToString());
				// The time string is built the same unpadded way as in BuildReceiveXml before the
				// reportset insert.
				string reporttime=System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Day.ToString() + " " + System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + ":" + System.DateTime.Now.Second.ToString();
				string insertSql="insert into reportset(reportid,reportdata,reporttime,reportowner) values ('" + reportid + "','" + reportdata + "','" + reporttime + "','" + SqlQuote(this.Page.Session["user"].ToString()) + "')";

				myDataService.ExecuteNonQuery(insertSql,1000);

				myDataService.Dispose();
				return reportid;
			}//end func
	}
}
