using EpNet;

namespace Informes.Modelo
{
    /// <summary>
    /// Base of the model elements that wrap an IDF object.
    /// </summary>
    public abstract class IdfObjectExtender : IIdfObjectExtender
    {
        protected IdfObjectExtender(IdfObject idfObject)
        {
            IdfObject = idfObject;
        }

        public IdfObject IdfObject { get; set; }

        public IdfReader Idf => IdfObject.IdfReader;
    }
}
