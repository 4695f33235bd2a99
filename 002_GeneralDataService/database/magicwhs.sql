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
exec('with bom (levelno, bprod, bchld, busage) as (select 1, bprod, bchld, busage from mbm where ('
	+ convert(varchar(10), @direction) + '=0 and bprod=''' + @prod + ''') or (' + convert(varchar(10), @direction) + '=1 and bchld=''' + @prod + ''')'
	+ ' union all select b.levelno+1, m.bprod, m.bchld, m.busage from bom b join mbm m on (' + convert(varchar(10), @direction) + '=0 and m.bprod=b.bchld) or ('
	+ convert(varchar(10), @direction) + '=1 and m.bchld=b.bprod) where ' + convert(varchar(10), @levelflag) + '=1 and b.levelno<20)'
	+ ' select * from (select levelno, bprod, bchld, busage from bom) mbmcx ' + @where)
GO
-- The material list of @prod: every part without parts of its own, with the quantity one @prod takes.
create procedure getfma @prod varchar(30) as
with bom (bchld, qty, levelno) as (select bchld, busage, 1 from mbm where bprod=@prod
	union all select m.bchld, b.qty*m.busage, b.levelno+1 from bom b join mbm m on m.bprod=b.bchld where b.levelno<20)
select b.bchld as item, i.itemdesc, sum(b.qty) as qty from bom b left join item i on i.item=b.bchld
where not exists (select 1 from mbm m where m.bprod=b.bchld) group by b.bchld, i.itemdesc
GO
