/*
 * Holds one card brand entry linked to a bank account, with two rates, a shortcut key and a
 * status. Each property is a hand-written getter and setter over a private field that stores and
 * returns the value unchanged, and the constructor sets all eight through those properties.
 */
namespace EvreVik.ViewModel {
    public class ClassBandeiraCartao {
        private int _id;
        public int id {
            get {
                return this._id;
            }

            set {
                this._id = value;
            }
        }

        private string _cod_banco;
        public string cod_banco {
            get {
                return this._cod_banco;
            }

            set {
                this._cod_banco = value;
            }
        }

        /// <summary>
        /// id_banco_contas is an integer reference while cod_banco is text; the class does not
        /// check that both point to the same bank.
        /// </summary>
        private int _id_banco_contas;
        public int id_banco_contas {
            get {
                return this._id_banco_contas;
            }

            set {
                this._id_banco_contas = value;
            }
        }

        private string _bandeira;
        public string bandeira {
            get {
                return this._bandeira;
            }

            set {
                this._bandeira = value;
            }
        }

        /// <summary>
        /// Rates are decimals stored exactly as given; this class applies no rounding and no range
        /// check.
        /// </summary>
        private decimal _taxa_d;
        public decimal taxa_d {
            get {
                return this._taxa_d;
            }

            set {
                this._taxa_d = value;
            }
        }

        private decimal _taxa_c;
        public decimal taxa_c {
            get {
                return this._taxa_c;
            }

            set {
                this._taxa_c = value;
            }
        }

        /// <summary>
        /// Held as a plain string, so nothing here checks that it names a usable key.
        /// </summary>
        private string _tecla_atalho;
        public string tecla_atalho {
            get {
                return this._tecla_atalho;
            }

            set {
                this._tecla_atalho = value;
            }
        }

        /// <summary>
        /// status is free text; no set of allowed values is enforced here.
        /// </summary>
        private string _status;
        public string status {
            get {
                return this._status;
            }

            set {
                this._status = value;
            }
        }

        public ClassBandeiraCartao(int id, string cod_banco, int id_banco_contas, string bandeira, decimal taxa_d, decimal taxa_c, string tecla_atalho, string status) {
            this.id = id;
            this.cod_banco = cod_banco;
            this.id_banco_contas = id_banco_contas;
            this.bandeira = bandeira;
            this.taxa_d = taxa_d;
            this.taxa_c = taxa_c;
            this.tecla_atalho = tecla_atalho;
            this.status = status;
        }
    }
}
