// Stand-in for the PayGo/Muxx TEF library (payment terminal): the transaction flows.
// No terminal is attached here, so the library cannot initialise: FluxoInitAsync returns false and the
// caller takes its own failure branch. Nothing is ever approved, pending or returned.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Muxx.Lib.Entities;
using Muxx.Lib.ValueObjects.Enums;

namespace Muxx.Lib.Services
{
    public static class Fluxos
    {
        private static readonly Dictionary<PWINFO, string> parametros = new Dictionary<PWINFO, string>();

        /// <summary>Asked during a flow whether the operator cancelled it.</summary>
        public static Func<bool> CancelarOperacaoFunc { get; set; }

        /// <summary>Fields returned by the last flow and accepted.</summary>
        public static List<InfoResultado> ResultsEnviadosComSucesso { get; } = new List<InfoResultado>();

        /// <summary>Fields returned by the last flow.</summary>
        public static List<InfoResultado> ResultsEnviados { get; } = new List<InfoResultado>();

        /// <summary>Forgets the parameters and results of the previous flow.</summary>
        public static void Clear()
        {
            parametros.Clear();
            ResultsEnviadosComSucesso.Clear();
            ResultsEnviados.Clear();
        }

        /// <summary>Sets a parameter for the next flow; a later value replaces an earlier one.</summary>
        public static void ParamsAdd(PWINFO info, string valor)
        {
            parametros[info] = valor;
        }

        /// <summary>Initialises the library and the terminal. No terminal is attached: false.</summary>
        public static Task<bool> FluxoInitAsync()
        {
            return Task.FromResult(false);
        }

        /// <summary>Runs the operation on the terminal. No terminal is attached: false.</summary>
        public static Task<bool> FluxoPrincipalAsync(PWOPER operacao)
        {
            return Task.FromResult(false);
        }

        /// <summary>True when an earlier transaction still awaits confirmation; none can here.</summary>
        public static bool PossuiPendencia()
        {
            return false;
        }

        /// <summary>Collects the fields returned by the last flow; with no terminal there are none.</summary>
        public static Task FluxoGetResultPwInfosAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>True when the last transaction must be confirmed or aborted; none was made here.</summary>
        public static bool RequerConfirmacao()
        {
            return false;
        }

        /// <summary>Sends the confirmation code. No transaction is open, so nothing is confirmed: false.</summary>
        public static bool FluxoConfirmacao(PWCNF confirmacao)
        {
            return false;
        }
    }
}
