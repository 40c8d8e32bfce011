/*
 * Checks the plugin's fixed version and URLs, and that retornaNumeroNfse gives 42 both for a
 * zero-padded number and for one with the year in front. The assembly attribute runs the tests one
 * at a time, as Ambiente's shared current directory needs.
 */
using nfsecomum;
using plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class IdentificacaoTestes
    {
        [Fact]
        public void VersaoEUrlsDoPlugin()
        {
            IPluginSolucao plugin = new plugin_tallano();
            // producao starts non-empty, so the test shows that the plugin clears it.
            string versao = "", producao = "x", homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);

            Assert.Equal("2", versao);
            Assert.Equal("", producao);
            Assert.Equal("https://homologacao.tallano.com.br/nfsews/NfseWS", homologacao);
        }

        [Fact]
        public void NumeroNfseSemOAnoAntes()
        {
            plugin_tallano plugin = new plugin_tallano();
            Assert.Equal("42", plugin.retornaNumeroNfse("000042"));
            Assert.Equal("42", plugin.retornaNumeroNfse("202600000042"));
        }
    }
}
