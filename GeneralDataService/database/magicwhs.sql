-- The database of the warehouse back end: the tables, views and procedures that the parts read
-- and write. No business data; the grid titles of the query results are configuration.
create table gridtitle (
	tablename varchar(50) not null,
	lang varchar(10) not null,
	columnname varchar(50) not null,
	title nvarchar(100) null,
	titlelength int null,
	columnlength int null,
	valuedfromtable varchar(50) null,
	valuedfromcolumn varchar(50) null,
	valuedfromshowcolumn varchar(50) null,
	dependcolumn varchar(50) null,
	valueddependcolumn varchar(50) null,
	fromcondition varchar(500) null,
	expression varchar(500) null,
	maxvalue varchar(50) null,
	minvalue varchar(50) null,
	inqsql varchar(1000) null,
	textlength int null,
	labellength int null,
	scale int null,
	isurl varchar(10) null,
	tooltip nvarchar(200) null,
	constraint PK_gridtitle primary key (tablename, lang, columnname)
)
create table item (
	item varchar(30) not null primary key,
	itemdesc nvarchar(100) null,
	drawno varchar(50) null,
	itemsize varchar(50) null,
	unit nvarchar(10) null,
	iclas varchar(20) null,
	serialflag int null,
	lotflag int null
)
create table mbm (
	bprod varchar(30) not null,
	bchld varchar(30) not null,
	busage decimal(18,4) not null,
	constraint PK_mbm primary key (bprod, bchld)
)
insert into gridtitle (tablename, lang, columnname, title) values ('mbmcx', 'cn', 'levelno', N'层次')
insert into gridtitle (tablename, lang, columnname, title) values ('mbmcx', 'cn', 'bprod', N'父件')
insert into gridtitle (tablename, lang, columnname, title) values ('mbmcx', 'cn', 'bchld', N'子件')
insert into gridtitle (tablename, lang, columnname, title) values ('mbmcx', 'cn', 'busage', N'用量')
GO
-- The BOM lines of @prod: going down (@direction 0: its parts) or up (1: where it is used), one
-- level (@levelflag 0) or all (1), filtered by @where ("where ...") when it is given.
create procedure getmbmcx @prod varchar(30), @direction int, @levelflag int, @where varchar(1000) as
create table #mbmcx (levelno int, bprod varchar(30), bchld varchar(30), busage decimal(18,4));
with bom (levelno, bprod, bchld, busage) as (select 1, bprod, bchld, busage from mbm where (@direction=0 and bprod=@prod) or (@direction=1 and bchld=@prod)
	union all select b.levelno+1, m.bprod, m.bchld, m.busage from bom b join mbm m on (@direction=0 and m.bprod=b.bchld) or (@direction=1 and m.bchld=b.bprod)
	where @levelflag=1 and b.levelno<20)
insert into #mbmcx select levelno, bprod, bchld, busage from bom;
exec('select * from #mbmcx ' + @where)
GO
-- The material list of @prod: every part without parts of its own, with the quantity one @prod takes.
create procedure getfma @prod varchar(30) as
with bom (bchld, qty, levelno) as (select bchld, cast(busage as decimal(38,8)), 1 from mbm where bprod=@prod
	union all select m.bchld, cast(b.qty*m.busage as decimal(38,8)), b.levelno+1 from bom b join mbm m on m.bprod=b.bchld where b.levelno<20)
select b.bchld as item, i.itemdesc, sum(b.qty) as qty from bom b left join item i on i.item=b.bchld
where not exists (select 1 from mbm m where m.bprod=b.bchld) group by b.bchld, i.itemdesc
GO
-- The document pages' entities and the tables their buttons read and write.
create table hph (pono varchar(20) not null primary key, vendorno varchar(20) null, vendorname nvarchar(100) null, totalamt decimal(18,2) null, confirmflag int null)
create table hpo (id int not null primary key, pono varchar(20) not null, item varchar(30) null, itemdesc nvarchar(100) null, price decimal(18,4) null, qty decimal(18,4) null, receiveqty decimal(18,4) null)
create table poreceipt (poreceiptno varchar(20) not null primary key, pono varchar(20) null, vendorno varchar(20) null, vendorname nvarchar(100) null, createdate datetime null, totalamt decimal(18,2) null)
create table poreceiptdetail (poreceiptno varchar(20) not null, hpoid int not null, item varchar(30) null, itemdesc nvarchar(100) null, price decimal(18,4) null, receiveqty decimal(18,4) null, receiveamount decimal(18,2) null, constraint PK_poreceiptdetail primary key (poreceiptno, hpoid))
create table receive (receiveno varchar(20) not null primary key, fromno varchar(20) null, vendorname nvarchar(100) null, receivedate datetime null, confirmflag int null)
create table receivedt (receiveno varchar(20) not null, line int not null, item varchar(30) null, drawno varchar(50) null, itemdesc nvarchar(100) null, qty decimal(18,4) null, warehouseno varchar(10) null, warehousename nvarchar(50) null, outno varchar(500) null, memo nvarchar(200) null, constraint PK_receivedt primary key (receiveno, line))
create table issue (issueno varchar(20) not null primary key, tono varchar(20) null, customername nvarchar(100) null, issuedate datetime null, confirmflag int null)
create table issuedt (issueno varchar(20) not null, line int not null, item varchar(30) null, drawno varchar(50) null, itemdesc nvarchar(100) null, qty decimal(18,4) null, warehouseno varchar(10) null, warehousename nvarchar(50) null, outno varchar(500) null, memo nvarchar(200) null, constraint PK_issuedt primary key (issueno, line))
create table machinerecord (item varchar(30) not null, outno int not null, indate datetime null, outdate datetime null, constraint PK_machinerecord primary key (item, outno))
create table objser (objectcode varchar(50) not null primary key, objectname nvarchar(100) null, cfmprtflag int null, curno int null, reporttitle nvarchar(100) null)
create table reportset (reportid varchar(30) not null primary key, reportdata ntext null, reporttime datetime null, reportowner varchar(30) null)
create table fonhand (item varchar(30) not null primary key, itemdesc nvarchar(100) null, drawno varchar(50) null, fqty decimal(18,4) null, fmin decimal(18,4) null, onhand decimal(18,4) null)
create table iwi (warehouseno varchar(10) not null, wprod varchar(30) not null, qty decimal(18,4) null, tqty decimal(18,4) null, aqty decimal(18,4) null, constraint PK_iwi primary key (warehouseno, wprod))
create table ith (id int identity(1,1) not null primary key, tprod varchar(30) null, ttype varchar(5) null, tres varchar(5) null, ttdte datetime null, tqty decimal(18,4) null, twhs varchar(10) null, tref varchar(20) null, thline varchar(20) null, thuser varchar(30) null, createdate datetime null, confirmflag int null, ext5 varchar(30) null, onhand decimal(18,4) null)
create table ili (warehouseno varchar(10) not null, wprod varchar(30) not null, lotno varchar(30) not null, qty decimal(18,4) null, tqty decimal(18,4) null, tref varchar(20) null, constraint PK_ili primary key (warehouseno, wprod, lotno))
create table fso (id int not null primary key, sono varchar(20) not null, sprod varchar(30) null, swhs varchar(10) null, lotno varchar(30) null, sqty decimal(18,4) null, fqty decimal(18,4) null, tqty decimal(18,4) null, thisqty decimal(18,4) null, ext3 varchar(30) null, finishflag int null)
create table fma (id int not null primary key, sono varchar(20) not null, mwhs varchar(10) null, mprod varchar(30) null, mproddesc nvarchar(100) null, mprodsize varchar(50) null, mqty decimal(18,4) null)
create table imeimenu (menuid varchar(20) not null, masterobj varchar(50) not null, mastertab varchar(50) not null, mastercol varchar(50) null, judgeflag varchar(50) null, partcol varchar(50) null, idcol varchar(50) null, whscol varchar(50) null, inoutflag varchar(5) null, constraint PK_imeimenu primary key (menuid, masterobj, mastertab))
create table serialno (serialno varchar(50) not null, detailid varchar(20) not null, mastertab varchar(50) not null, part varchar(30) null, whs varchar(10) null, inoutflag varchar(5) null, createdate datetime null, constraint PK_serialno primary key (serialno, detailid, mastertab))
create table iclas (iclas varchar(20) not null primary key, iclasname nvarchar(50) null, imeiflag int null)
create table para (parano varchar(10) not null primary key, paravalue nvarchar(100) null, paradesc nvarchar(100) null)
-- the settings the document buttons read: 44 the sets a work order may issue beyond its own, 45 a serial number's length
insert into para (parano, paravalue, paradesc) values ('44', '0', N'工单超发套数')
insert into para (parano, paravalue, paradesc) values ('45', '15', N'序列号长度')
create table soreceipt (soreceiptno varchar(20) not null primary key, sono varchar(20) null, sprod varchar(30) null, mwhs varchar(10) null, createdate datetime null, createuser varchar(30) null)
create table soreceiptdetail (soreceiptno varchar(20) not null, fmaid int not null, sono varchar(20) null, mwhs varchar(10) null, mprod varchar(30) null, mproddesc nvarchar(100) null, mprodsize varchar(50) null, issqty decimal(18,4) null, constraint PK_soreceiptdetail primary key (soreceiptno, fmaid))
create table a711simulationinquiry (id int not null primary key, item1 varchar(30) null, item2 varchar(30) null, item3 varchar(30) null, fqty1 decimal(18,4) null, fqty2 decimal(18,4) null, fqty3 decimal(18,4) null)
-- The menus, objects and settings of the application that the setup adjusts.
create table menumaster (menuid varchar(10) not null primary key, menudesc nvarchar(100) null, menustat int null)
create table todolist (todono int not null primary key, todomenuid varchar(10) null, inactive int null)
create table obe (menuid varchar(10) not null, objectname varchar(50) not null, gfilter varchar(1000) null, gorder varchar(200) null, listlines varchar(10) null, constraint PK_obe primary key (menuid, objectname))
create table objdes (objectcode varchar(50) not null, lang varchar(10) not null, objectname nvarchar(100) null, constraint PK_objdes primary key (objectcode, lang))
create table obdsys (menuid varchar(10) not null, objectname varchar(50) not null, entityname varchar(50) not null, showcolumn varchar(50) not null, sortby varchar(10) null, orderby varchar(10) null, reviseflag varchar(5) null, constraint PK_obdsys primary key (menuid, objectname, entityname, showcolumn))
create table ttype (ttype varchar(5) not null primary key, ttypedesc nvarchar(50) null, negative int null, ext1flag int null, ext2flag int null, ext3flag int null, ext4flag int null, ext5flag int null, ext6flag int null)
create table gridtitlesys (tablename varchar(50) not null, lang varchar(10) not null, columnname varchar(50) not null, fromcondition varchar(500) null, constraint PK_gridtitlesys primary key (tablename, lang, columnname))
create table news (serialcolumn int not null primary key, title nvarchar(200) null)
create table oba (menuid varchar(10) not null, actiontype varchar(10) not null, orderby int null, constraint PK_oba primary key (menuid, actiontype))
create table boutreceiptinquiry (id int not null primary key, fromdate datetime null, todate datetime null)
create table a711simulation (item varchar(30) not null primary key, nouse varchar(5) null, itemdesc nvarchar(100) null, drawno varchar(50) null, fmin decimal(18,4) null, fqty decimal(18,4) null, fshort decimal(18,4) null, excess decimal(18,4) null)
GO
-- The serial numbers of @part received into @whs and not issued since, last received first.
create procedure getserialwithonhandlastin @part varchar(30), @whs varchar(10) as
select s.serialno from serialno s where s.part=@part and s.whs=@whs and s.inoutflag='1'
	and not exists (select 1 from serialno o where o.serialno=s.serialno and o.part=s.part and o.inoutflag='2' and o.createdate>=s.createdate)
order by s.createdate desc
GO
-- 'ok' when @sets more sets may be issued for work order @sono (its sets, and @works more, less the
-- sets issued so far), else the reason.
create procedure gettqtybysono @sono varchar(20), @works decimal(18,4), @sets decimal(18,4) as
select case when @sets is null or @sets<=0 then N'发料套数必须大于零！'
	when not exists (select 1 from fso where sono=@sono) then N'工单不存在！'
	when (select sum(isnull(tqty,0)) from fso where sono=@sono) + @sets > (select sum(isnull(sqty,0)) from fso where sono=@sono) + isnull(@works,0) then N'本次发料套数超过工单可发套数！'
	else 'ok' end as result
GO
-- Per part, the quantity received (ith, type R) from @fromdate to @todate (yyyy-mm-dd), both days included.
create procedure boutreceiptallreport @fromdate varchar(30), @todate varchar(30) as
select t.tprod, i.itemsize as tprodsize, i.itemdesc as tproddesc, c.iclasname, sum(t.tqty) as tqty
from ith t left join item i on i.item=t.tprod left join iclas c on c.iclas=i.iclas
where t.ttype='R' and t.ttdte>=@fromdate and t.ttdte<=@todate + ' 23:59:59'
group by t.tprod, i.itemsize, i.itemdesc, c.iclasname order by t.tprod
GO
-- Stock on hand follows the inventory transactions written into ith.
create trigger insith on ith for insert as
update fonhand set onhand = isnull(onhand, 0) + (select sum(i.tqty) from inserted i where i.tprod = fonhand.item)
where item in (select i.tprod from inserted i)
GO
