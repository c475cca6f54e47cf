/*
 * Defines the common node of the entry tree, a named and tagged item with a parent, a length and a
 * deletion status. It combines check state, expansion, enumeration, random access, a child list
 * and property-change notification. Walk and Count are declared for visiting and counting entries.
 */
using System;
using System.ComponentModel;
using VALMELOR.Foundation;
using VALMELOR.Foundation.IO;
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical;

public interface IEntry : IData, IExpandable, ICheckable, IEnumable, IRandomAccess, IChildList<IEntry>, INotifyPropertyChanged
{
    IEntry Parent { get; set; }
    int Total { get;set; }
    string Name { get; set; }
    ulong ItemLength { get; set; }
    DELETE_STATUS Deleted { get; set; }
    string IconKey { get; }
    EntryList<Tag> Tags { get; }

    bool IsSelected { get; set; }
    bool IsExpanded { get; set; }
    
    string FullPath { get; set; }
    bool IsMountedOnUI { get; set; }

    void Walk(Func<IEntry, IEntry> cb);
    long Count();
    void NotifyPropertyChanged(string prop);
}
