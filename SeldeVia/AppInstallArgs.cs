/*
 * Carries the details of one app install event: a result code, the request's source, a message, a
 * timestamp, the local IP and a size. A new instance starts as a success sent internally, stamped
 * with the current time and address.
 */
using System;
using System.Net.Sockets;

namespace SeldeVia
{
///<summary>
///设备安装应用时传递的消息体
///</summary>

public class AppInstallArgs
{
//0未知错误，1成功，2解析包失败，3用户取消，4安装失败，5，不支持应用类型安装
private int _code;
public int code { get { return _code;} set  { _code = value; } }
private int _source;
//-2内部发送，-1本机提交，0,WEb，10,android, 20,ios
public int source { get { return _source;} set  { _source = value; } }
private string _msg;
public string msg { get { return  _msg; } set { _msg = value; } }
private string _time;
public string time { get { return _time; } set { _time = value; } }
private string _ip;
public string ip { get { return _ip; } set { _ip = value; } }
private int _size;
public int size { get { return _size; } set { _size = value; } }
public AppInstallArgs()
{
     code = 1;
    source = -2;
    // The time is kept as text in year/month/day 24-hour form, not as a DateTime.
    time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
    ip = Common.GetIPAddress();
}

}
}
