using System;
using System.Collections.Generic;

public class RemoteManager : Singleton<RemoteManager>
{
    public List<TableData> table;

    /// <summary>
    /// One row of a lesson: a picture and the names of its sounds.
    /// </summary>
    [Serializable]
    public class TableData
    {
        public string resim;
        public int resim_metindir;
        public string ses;
        public string soruses;
        public string cevapses;
        public string kelimeses;
        public string metinses;
        public string s1;
        public string s2;
        public string s3;
        public string s4;
        public string s5;
        public string s6;
        public string s7;
        public string s8;
        public string s9;
        public string s10;
    }
}
