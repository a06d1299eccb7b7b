/*
 * Plain data record of a test: its name, EduId and multichoice flag.
 */
using System;
using CookComputing.XmlRpc;

namespace RemoteService.Model.XmlRpc.Protocol
{
    public class Test
    {
        public string Name;
        public int EduId;
        public Boolean Multichoice;
    }
}
