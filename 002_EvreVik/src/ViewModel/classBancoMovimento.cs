/*
 * Holds one bank movement row for display. Each property wraps a private backing field through a
 * getter and setter that pass the value through unchanged, with no validation and no change
 * notification. A bound WPF view therefore will not refresh if a value changes after binding.
 */
namespace EvreVik.ViewModel {
    public class classBancoMovimento {
        private int _id;
        public int id {
            get {
                return this._id;
            }

            set {
                this._id = value;
            }
        }

        /// <summary>
        /// imgCheck is kept as a string rather than an image object, so the row stays a plain value
        /// holder.
        /// </summary>
        private string _imgCheck;
        public string imgCheck {
            get {
                return this._imgCheck;
            }

            set {
                this._imgCheck = value;
            }
        }

        private string _num_titulo;
        public string num_titulo {
            get {
                return this._num_titulo;
            }

            set {
                this._num_titulo = value;
            }
        }

        private string _tipo_movimento;
        public string tipo_movimento {
            get {
                return this._tipo_movimento;
            }

            set {
                this._tipo_movimento = value;
            }
        }

        /// <summary>
        /// decimal keeps amounts exact; the sign is not interpreted here, so any meaning tied to
        /// tipo_movimento is left to the code that reads the row.
        /// </summary>
        private decimal _valor;
        public decimal valor {
            get {
                return this._valor;
            }

            set {
                this._valor = value;
            }
        }

        private string _desc_movimento;
        public string desc_movimento {
            get {
                return this._desc_movimento;
            }

            set {
                this._desc_movimento = value;
            }
        }

        private string _codigo_banco;
        public string codigo_banco {
            get {
                return this._codigo_banco;
            }

            set {
                this._codigo_banco = value;
            }
        }

        private string _banco;
        public string banco {
            get {
                return this._banco;
            }

            set {
                this._banco = value;
            }
        }

        /// <summary>
        /// Written as System.DateTime because the file has no using for System.
        /// </summary>
        private System.DateTime _data_movimento;
        public System.DateTime data_movimento {
            get {
                return this._data_movimento;
            }

            set {
                this._data_movimento = value;
            }
        }

        /// <summary>
        /// Assigns through the public properties, so any logic placed in a setter also runs during
        /// construction; for now every setter only stores the value.
        /// </summary>
        public classBancoMovimento(int id, string imgCheck, string num_titulo, string tipo_movimento, decimal valor, string desc_movimento, string codigo_banco, string banco, System.DateTime data_movimento) {
            this.id = id;
            this.imgCheck = imgCheck;
            this.num_titulo = num_titulo;
            this.tipo_movimento = tipo_movimento;
            this.valor = valor;
            this.desc_movimento = desc_movimento;
            this.codigo_banco = codigo_banco;
            this.banco = banco;
            this.data_movimento = data_movimento;
        }
    }
}
