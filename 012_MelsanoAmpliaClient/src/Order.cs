/*
 * Builds client-side orders from API order models. Order holds parameters decoded at run time from
 * the newer model, plus the obsolete PkiBrazil fields, which it fills from either model version.
 * Order<TParameters> receives parameters that the model has already typed.
 */
using System;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Client
{
    public class Order : BaseOrder
    {
        public CertificateParameters Parameters { get; set; }
        [Obsolete("Use GetParametersAs<PkiBrazilCertificateParameters>() instead")]
        public PkiBrazilOrderFields PkiBrazil { get; set; }

        internal Order(OrderModel model) :
            base(model)
        {
            // The older model's PKI Brazil data is wrapped with no null check, and Parameters
            // stays null.
            PkiBrazil = new PkiBrazilOrderFields(model.PkiBrazil);
        }

        internal Order(OrderModel2 model) :
            base(model)
        {
            
            // Decode turns the model's raw parameters into a CertificateParameters subclass; the
            // type test below depends on its runtime type.
            Parameters = CertificateParameters.Decode(model.Parameters);

            if (Parameters is PkiBrazilCertificateParameters pkiBrazil)
            {
                PkiBrazil = new PkiBrazilOrderFields(pkiBrazil);
            }
        }

        /// <summary>
        /// Returns the stored instance when its runtime type matches or derives from TParameters;
        /// otherwise it throws InvalidOperationException, naming the stored format and the
        /// requested type.
        /// </summary>
        public TParameters GetParametersAs<TParameters>() where TParameters : CertificateParameters
        {
            if (Parameters is TParameters certParams)
            {
                return certParams;
            }

            throw new InvalidOperationException($"Certificate parameters of type {Parameters.Format} cannot be cast to {typeof(TParameters).FullName}");
        }
    }

    /// <summary>
    /// The model supplies parameters of TParameters, so no decoding or PkiBrazil copy takes place.
    /// </summary>
    public class Order<TParameters> : BaseOrder where TParameters: CertificateParameters
    {
        public TParameters Parameters { get; set; }

        internal Order(OrderModel2<TParameters> model) :
            base(model)
        {
            Parameters = model.Parameters;
        }
    }
}
