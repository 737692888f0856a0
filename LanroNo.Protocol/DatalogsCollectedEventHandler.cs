/*
 * Callback type taking an int, a DateTime and a list of Datalog objects.
 */
using System;
using System.Collections.Generic;

namespace LanroNo.Protocol
{
    public delegate void DatalogsCollectedEventHandler(int rec, DateTime dt, List<Datalog> datalogs);
}
