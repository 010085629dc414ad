/*
 * Keeps one FastReport Report per instance and returns that same object from every Imprimir call,
 * so callers share and configure it.
 */
using EvreVik.Relatorios.Etiqueta;
using EvreVik.Selects;
using FastReport;
using System;
using ViewModel;

namespace EvreVik.Relatorios.ClassRelatorios
{
    public class ClassImpRelatRastro
    {
        #region Atributos da Classe
        private Report report = new Report();
        string Domian = AppDomain.CurrentDomain.BaseDirectory;
        #endregion

        public Report Imprimir()
        {
            return report;
        }
    }
}
