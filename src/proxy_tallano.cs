/*
 * SOAP client for three operations of the Tallano NFS-e service. Each method sends the header
 * message and the data message as two plain string elements in a wrapped document/literal request.
 * It returns the outputXML string of the reply, so the ABRASF XML travels as escaped text rather
 * than as nested elements. The caller sets Url and ClientCertificates before calling.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

// Cliente SOAP do serviço NFS-e Tallano (document/literal wrapped)
namespace proxy_tallano
{
    [WebServiceBinding(Name = "NfseWSSoapBinding", Namespace = NfseWS.NAMESPACE)]
    public class NfseWS : SoapHttpClientProtocol
    {
        public const string NAMESPACE = "http://nfse.abrasf.org.br";

        /// <summary>
        /// NAMESPACE serves both as the request and response namespace and as the prefix of the
        /// SOAPAction, which ends in the operation name.
        /// </summary>
        [SoapDocumentMethod(NAMESPACE + "/RecepcionarLoteRpsSincrono", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML", Form = XmlSchemaForm.Unqualified)]
        public string RecepcionarLoteRpsSincrono([XmlElement(Form = XmlSchemaForm.Unqualified)] string nfseCabecMsg, [XmlElement(Form = XmlSchemaForm.Unqualified)] string nfseDadosMsg)
        {
            // Invoke finds the operation by this method name; element 0 of its result array is the
            // single return value.
            return (string)this.Invoke("RecepcionarLoteRpsSincrono", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
        }

        [SoapDocumentMethod(NAMESPACE + "/ConsultarNfseFaixa", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML", Form = XmlSchemaForm.Unqualified)]
        public string ConsultarNfseFaixa([XmlElement(Form = XmlSchemaForm.Unqualified)] string nfseCabecMsg, [XmlElement(Form = XmlSchemaForm.Unqualified)] string nfseDadosMsg)
        {
            return (string)this.Invoke("ConsultarNfseFaixa", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
        }

        [SoapDocumentMethod(NAMESPACE + "/CancelarNfse", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("outputXML", Form = XmlSchemaForm.Unqualified)]
        public string CancelarNfse([XmlElement(Form = XmlSchemaForm.Unqualified)] string nfseCabecMsg, [XmlElement(Form = XmlSchemaForm.Unqualified)] string nfseDadosMsg)
        {
            return (string)this.Invoke("CancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
        }
    }
}
