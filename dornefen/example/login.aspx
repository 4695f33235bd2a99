<%@ Page Language="C#" %>
<%-- A sample of the host application's login page, which the setup customises: the parameters of
     its one call of the main window and the two statements at the bottom. --%>
<html>
<head>
<title>神奇仓库管理软件</title>
<script language="javascript">
var statement1="神奇软件 版权所有";
var statement2="技术支持：400-000-0000";
window.openmain = function (params) {
	window.open('main.aspx?user=' + document.getElementById('user').value + (params || ''), 'main');
};
</script>
</head>
<body>
<input id="user" /> <input type="button" value="登录" onclick="openmain();" />
<div id="bottom"><script language="javascript">document.write(statement1 + '<br/>' + statement2);</script></div>
</body>
</html>
