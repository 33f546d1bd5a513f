/*
 * Base adapter whose two conversions both throw NotImplementedException; subclasses re-list
 * ICommandAdapter so interface calls reach the methods they declare.
 */
using System;
using LorneDex.WS800.Common.Exceptions;
using LorneDex.WS800.Common.Helper;

namespace LorneDex.WS800.Repository.Command.Adapter;

public class GenericCommandAdapter : ICommandAdapter
{
    public object ToCommandData(object model)
    {
        throw new NotImplementedException();
    }

    public object ToModel(object commandData)
    {
        throw new NotImplementedException();
    }
}
