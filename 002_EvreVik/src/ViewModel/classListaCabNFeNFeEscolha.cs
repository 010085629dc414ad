/*
 * CabNFeEscolha holds one header row (id, num_nfe, dest_cnpj_cpf, dest_razao_social, emi_ibge)
 * together with an escolha flag. RootCabEscolha wraps RowRootCabEscolha rows that hold the same
 * header as strings. A row has no escolha, so the flag comes from whoever builds CabNFeEscolha
 * rather than from the row.
 */
using System;

namespace EvreVik.ViewModel
{
    public class CabNFeEscolha
    {

        public int id { get; set; }
        public string num_nfe { get; set; }
        public string dest_cnpj_cpf { get; set; }
        public string dest_razao_social { get; set; }
        /// <summary>
        /// escolha is passed to the constructor and can be changed later through its setter, so it
        /// is the one field here meant to carry a selection.
        /// </summary>
        public bool escolha { get; set;}
        public int emi_ibge { get; set; }



        public CabNFeEscolha(int id, string num_nfe, String dest_cnpj_cpf, string dest_razao_social,  bool escolha, int emi_ibge)
        {

            this.id = id;
            this.num_nfe = num_nfe;
            this.dest_cnpj_cpf = dest_cnpj_cpf;
            this.dest_razao_social = dest_razao_social;
            this.escolha = escolha;
            this.emi_ibge = emi_ibge;
        }
    }

    public class RootCabEscolha
    {
        public RowRootCabEscolha[] rows { get; set; }

    }

    public class RowRootCabEscolha
    {
        public string id { get; set; }
        public string num_nfe { get; set; }
        public string dest_cnpj_cpf { get; set; }
        /// <summary>
        /// id_destinatario has no counterpart in CabNFeEscolha, so it cannot be carried over when a
        /// row becomes a typed object.
        /// </summary>
        public string id_destinatario { get; set; }
        public string dest_razao_social { get; set; }

        public string emi_ibge { get; set; }

 
    }

}
