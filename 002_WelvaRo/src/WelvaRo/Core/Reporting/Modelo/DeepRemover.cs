/*
 * Removes elements from a list and also removes each element's IdfObject from the shared
 * IdfReader, so that the list and the IDF model stay in step.
 */
using Informes.Modelo;
using EpNet;
namespace WelvaRo.Core.Reporting.Modelo
{
    internal class DeepRemover<T> where T : IIdfObjectExtender
    {
        IdfReader idf;
        public DeepRemover(IdfReader idf)
        {
            this.idf = idf;
        }
        public void DeepRemove(List<T> list,T element)
        {
            list.Remove(element);
            idf.Remove(element.IdfObject);
        }
        public void DeepRemoveAll(List<T> list,Predicate<T> match)
        {
            // ToList takes a copy of the matches first, because removing from the list while the
            // Where query is still enumerating it would throw.
            foreach (var item in list.Where(c=>match(c)).ToList())
            {
                idf.Remove(item.IdfObject);
                list.Remove(item);
            }
        }
    }
}
