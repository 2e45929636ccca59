/*
 * Contract pairing a read-only IdfReader with a settable IdfObject.
 */
using EpNet;

namespace Informes.Modelo
{
    public interface IIdfObjectExtender
    {
        IdfReader Idf { get; }
        IdfObject IdfObject { get; set; }
    }
}
