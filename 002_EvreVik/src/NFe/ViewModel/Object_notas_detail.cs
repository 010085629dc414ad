/*
 * Describes the installment data for a note: a root object whose rows array holds one entry per
 * installment, with every field kept as a string.
 */
using Dropbox.Api;
using EvreVik;
using EvreVik.Relatorios;
using EvreVik.ViewModel;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Npgsql;
using Selects;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.Security;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Application;

namespace EvreVik.NFe.ViewModel
{
    public class Rootobject
    {
        public Row[] rows { get; set; }
    }

    /// <summary>
    /// Values such as amount, due date and installment number arrive as text, so callers must
    /// convert them.
    /// </summary>
    public class Row
    {
        public string c_tipo_paga { get; set; }
        public string n_parcela { get; set; }
        public string c_cpfcnpj { get; set; }
        public string v_titulo { get; set; }
        public string dt_venc { get; set; }
        public string stok { get; set; }
        public string c_num_titulo { get; set; }
        public string c_parcela { get; set; }
    }
}
