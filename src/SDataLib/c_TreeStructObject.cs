/*
 * Serializable tree-node record. sled, spsled and sppred link fields start at -1, pred takes the
 * parent id and nran takes the analog id. The name is taken from the argument, and the other
 * fields get fixed starting values. The change flags start false.
 */
using System;

namespace SData
{
    [Serializable]
    public class c_TreeStructObject
    {
        public int sled { get; set; }
        public int pred { get; set; }
        public int spsled { get; set; }
        public int sppred { get; set; }
        public string name { get; set; }
        public string metka { get; set; }
        public Char type { get; set; }
        public Char telo { get; set; }
        public int nran { get; set; }
        public int resh { get; set; }

        public bool added { get; set; }
        public bool modified { get; set; }
        public bool deleted { get; set; }

        public c_TreeStructObject(int analog_identificator, int parent_identificator, string name)
        {
            // Link fields other than pred stay -1 until assigned.
            sled = -1;
            pred = parent_identificator;
            spsled = -1;
            sppred = -1;
            this.name = name;
            metka = "metka";
            type = '-';
            telo = '+';
            nran = analog_identificator;
            resh = 0;
            added = false;
            modified = false;
            deleted = false;
        }
    }
}
