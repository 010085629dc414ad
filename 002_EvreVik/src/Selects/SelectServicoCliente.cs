using EvreVik.classWebServiceRestFull;
using EvreVik.NFSe;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    /// <summary>
    /// Reads the services billed to a customer (clifor_servico, with the code, law and description
    /// of the municipal activity in nfs_atividades). The web version asks
    /// Servicos/ServicosCliente.php through classWebServicos. Errors are written to the console.
    /// </summary>
    public class SelectServicoCliente
    {
        public ObservableCollection<classServicosCliente> ListServicosCliente = new ObservableCollection<classServicosCliente>();

        /// <summary>
        /// Lists one customer's services in the order they were added and keeps them in
        /// ListServicosCliente.
        /// </summary>
        public async Task<ObservableCollection<classServicosCliente>> ListaServicosCliente(string StrCnn, int id_clifor)
        {
            ListServicosCliente = new ObservableCollection<classServicosCliente>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListServicosCliente = await wServicos.ListaServicosCliente(id_clifor.ToString());
                return ListServicosCliente;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    await Conex1.OpenAsync();

                    string SQL = "select s.id, s.id_clifor, s.id_servico, a.cod_atv_municipio, a.lei, a.descricao, s.codcidade, s.uf, " +
                                 "s.alicota_iss, s.valor_servico, s.valor_desconto, s.unidade " +
                                 "from clifor_servico s join nfs_atividades a on a.id = s.id_servico " +
                                 "where s.id_clifor = @id_clifor order by s.id;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);

                        using (NpgsqlDataReader ds1 = await Cmd1.ExecuteReaderAsync())
                        {
                            while (await ds1.ReadAsync())
                            {
                                ListServicosCliente.Add(new classServicosCliente(
                                    ds1.GetInt32(ds1.GetOrdinal("id")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_servico")),
                                    ds1.GetInt32(ds1.GetOrdinal("cod_atv_municipio")),
                                    ds1.IsDBNull(ds1.GetOrdinal("lei")) ? 0 : Convert.ToInt32(ds1.GetValue(ds1.GetOrdinal("lei"))),
                                    ds1.GetString(ds1.GetOrdinal("descricao")),
                                    ds1.IsDBNull(ds1.GetOrdinal("codcidade")) ? 0 : ds1.GetInt32(ds1.GetOrdinal("codcidade")),
                                    ds1.IsDBNull(ds1.GetOrdinal("uf")) ? "" : ds1.GetString(ds1.GetOrdinal("uf")),
                                    ds1.IsDBNull(ds1.GetOrdinal("alicota_iss")) ? 0 : ds1.GetDecimal(ds1.GetOrdinal("alicota_iss")),
                                    ds1.IsDBNull(ds1.GetOrdinal("valor_servico")) ? 0 : ds1.GetDecimal(ds1.GetOrdinal("valor_servico")),
                                    ds1.IsDBNull(ds1.GetOrdinal("valor_desconto")) ? 0 : ds1.GetDecimal(ds1.GetOrdinal("valor_desconto")),
                                    ds1.IsDBNull(ds1.GetOrdinal("unidade")) ? "" : ds1.GetString(ds1.GetOrdinal("unidade"))));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return ListServicosCliente;
        }

        /// <summary>
        /// Returns the highest id in clifor_servico, which the caller takes as the id of the row it
        /// has just inserted; 0 when the table is empty or the query fails.
        /// </summary>
        public async Task<int> SelectMaxID(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wServicos.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    await Conex1.OpenAsync();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select coalesce(max(id), 0) from clifor_servico;", Conex1))
                    {
                        return Convert.ToInt32(await Cmd1.ExecuteScalarAsync());
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return 0;
        }

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        classWebServicos wServicos = new classWebServicos();
    }
}
