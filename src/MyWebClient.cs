/*
 * A WebClient that gives each request a timeout set in seconds, 7200 by default, converted to
 * milliseconds.
 */
using UnityEngine;
using System;
using System.Net;

[System.Serializable]
public class MyWebClient : WebClient
{
    [TooltipAttribute("The timeout in seconds")]
    public int timeout = 7200;
    protected override WebRequest GetWebRequest(Uri uri)
    {
        WebRequest request = base.GetWebRequest(uri);
        request.Timeout = timeout*1000;
        return request;
    }
}
