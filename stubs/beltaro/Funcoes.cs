// Stand-in: funções genéricas do integrador NFS-e (Funcoes.FunGenericas), com só o que o plug-in chama.
// Os complementos do configurador ficam em complementos.txt, na pasta de trabalho: linhas cnpj;chave;valor.
using System.IO;

namespace Funcoes
{
    public static class FunGenericas
    {
        public static string BuscaComplementosConfigurador(string cnpj, string chave)
        {
            if (!File.Exists("complementos.txt"))
            {
                return "";
            }
            foreach (string linha in File.ReadAllLines("complementos.txt"))
            {
                string[] campos = linha.Split(';');
                if (campos.Length == 3 && campos[0] == cnpj && campos[1] == chave)
                {
                    return campos[2];
                }
            }
            return "";
        }

        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            return BuscaComplementosConfigurador(cnpj, "NumeroNotaPrefeitura") == "sim";
        }

        public static string retornaNumeroNfse(string numeroNfse)
        {
            if (numeroNfse.Trim().Length > 11)
            {
                numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();
            }
            return numeroNfse == "" ? "0" : int.Parse(numeroNfse).ToString();
        }
    }
}
