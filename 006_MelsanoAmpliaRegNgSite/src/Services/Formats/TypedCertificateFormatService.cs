/*
 * Bridges the untyped ICertificateFormatService interface to strongly typed format
 * implementations. Each public interface method checks that the incoming Order, Holder or
 * CertificateType is the subclass's type, throws InvalidOperationException if it is not, and
 * forwards to an abstract or virtual overload that takes the typed entity. Parameter objects are
 * cast through object instead, so a mismatch surfaces as InvalidCastException. Subclasses supply
 * the typed pieces, such as order creation, parameter extraction and IsOrganizational. This class
 * supplies defaults for subject naming, the prepare-issuing response, certificate type creation
 * and CSR filling.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.Formats
{
    /// <summary>
    /// The eight type parameters pair each entity or request with its format-specific class; only
    /// TOrder, THolder and TCertificateType are constrained, so the parameter types can be any type
    /// a subclass chooses.
    /// </summary>
    public abstract class TypedCertificateFormatService<TOrder, THolder, TOrderParameters, THolderParameters, TOrderCreationParameters, THolderUpdateParameters, TCertificateType, TCreatePreApprovedOrderRequest> : ICertificateFormatService where TOrder : Entities.Order where THolder : Entities.Holder where TCertificateType : CertificateType
    {
        public abstract Dictionary<string, StateModel> States { get; }

        protected abstract Task<TOrder> CreateOrderAsync(TOrderCreationParameters parameters, TCertificateType type, OrderCreationContext? context = null);

        protected abstract void UpdateHolderParameters(THolder holder, THolderUpdateParameters parameters);

        protected abstract TOrderParameters GetOrderParameters(TOrder order);

        protected abstract THolderParameters GetHolderParameters(THolder holder);

        protected abstract Task<CertificateParameters> GetOrderCertificateParametersAsync(TOrder order);

        public abstract List<NameValue> GetHolderInfo(TOrder order);

        public abstract List<List<NameValue>> GetDocumentHolderInfo(TOrder order);

        public abstract string GetHolderIdentifierWithLabel(TOrder order);

        protected abstract void ValidateHolderParameters(TOrder order, THolderUpdateParameters request, BusinessService business);

        public abstract void ReuseHolderParameters(THolder holder, THolder reusedHolder);

        public abstract string GetCertificateTypeDenominator(TOrder certificateType);

        public abstract void UpdateCertificateType(TCertificateType certificateType, CertificateTypeBaseRequest request);

        public abstract string GetSubjectIdentifierLabel(TOrder order);

        public abstract string GetSubjectIdentifier(TOrder order);
        /// <summary>
        /// Drives both GetSubjectName and FillPrepareCertificateIssuingResponse, so it decides
        /// whether the organization or the person is the certificate subject.
        /// </summary>
        protected abstract bool IsOrganizational(TOrder order);

        /// <summary>
        /// Returns the organization name for organizational orders and the holder's personal name
        /// otherwise; the untyped GetSubjectName below forwards here, so an override changes both.
        /// </summary>
        public virtual string GetSubjectName(TOrder order)
        {
            if (IsOrganizational(order))
            {
                return order.Holder.OrganizationName;
            }
            return order.Holder.Name;
        }
        public abstract Order CreatePreApprovedOrder(TCertificateType certificateType, TCreatePreApprovedOrderRequest request, BusinessService business);

        /// <summary>
        /// Default pair: the flag reports false and FillFromCsr throws NotSupportedException; a
        /// subclass that supports CSRs overrides both to keep them in agreement.
        /// </summary>
        public virtual bool CanFillFromCsr => false;

        public virtual PrepareCertificateIssuingResponse2 FillPrepareCertificateIssuingResponse(PrepareCertificateIssuingRequest request, TOrder order, PrepareCertificateIssuingResponse2 response)
        {
            // The same response object is filled and returned. For an organizational order the
            // organization is the subject and the person goes into the Holder fields; otherwise
            // the person is the subject and the organization goes into the Organization fields, so
            // neither pair is lost.
            response.IsOrganizational = IsOrganizational(order);
            if (response.IsOrganizational)
            {
                response.SubjectName = order.Holder.OrganizationName;
                response.SubjectIdentifier = order.Holder.OrganizationIdentifier;
                response.HolderName = order.Holder.Name;
                response.HolderIdentifier = order.Holder.Identifier;
            }
            else
            {
                response.SubjectName = order.Holder.Name;
                response.SubjectIdentifier = order.Holder.Identifier;
                response.OrganizationName = order.Holder.OrganizationName;
                response.OrganizationIdentifier = order.Holder.OrganizationIdentifier;
            }
            return response;
        }

        public virtual CertificateType CreateCertificateType(CertificateTypeCreateRequest request)
        {
            // There is no new() constraint, so a TCertificateType without a public parameterless
            // constructor fails here at run time with MissingMethodException rather than at
            // compile time. The new instance is then filled from the request through the typed
            // UpdateCertificateType.
            var type = Activator.CreateInstance<TCertificateType>();
            UpdateCertificateType(type, request);
            return type;
        }

        public virtual void FillFromCsr(TOrder order, Csr csr)
        {
            throw new NotSupportedException();
        }

        #region ICertificateFormatService
        public async Task<Order> CreateOrderAsync<TParams, TParamCertificateType>(TParams parameters, TParamCertificateType type, OrderCreationContext? context = null)
        {
            // The casts through object let unconstrained generic arguments convert to the subclass
            // types, and a wrong type throws InvalidCastException. Overload resolution prefers the
            // non-generic protected CreateOrderAsync for these typed arguments, so this method
            // does not call itself.
            return await CreateOrderAsync((TOrderCreationParameters)(object)parameters!, (TCertificateType)(object)type!, context);
        }

        public TParams GetOrderParameters<TParams>(Order order) where TParams : class
        {
            // There are two separate failures: an Order of the wrong class gives
            // InvalidOperationException, while typed parameters that are not a TParams become an
            // ApiException with SpecifiedTypeNotSupported that names the order and its format.
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            if (!(GetOrderParameters(typedOrder) is TParams returnValue))
            {
                throw new ApiException(ErrorCodes.SpecifiedTypeNotSupported, $"Order {order.Number} has certificate format {order.CertificateFormat} which cannot be converted to {typeof(TParams).Name}");
            }
            return returnValue;
        }

        public TParams GetHolderParameters<TParams>(Holder holder) where TParams : class
        {
            if (!(holder is THolder typedHolder))
            {
                throw new InvalidOperationException("Only " + typeof(THolder).Name + " is supported");
            }
            // Same two-step check as GetOrderParameters; here the error message reads the format
            // through holder.Order.
            if (!(GetHolderParameters(typedHolder) is TParams returnValue))
            {
                throw new ApiException(ErrorCodes.SpecifiedTypeNotSupported, $"Holder {holder.Id} has certificate format {holder.Order.CertificateFormat} which cannot be converted to {typeof(TParams).Name}");
            }
            return returnValue;
        }

        public async Task<CertificateParameters> GetOrderCertificateParametersAsync(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return await GetOrderCertificateParametersAsync(typedOrder);
        }

        public List<NameValue> GetHolderInfo(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            // Inside this method typedOrder is a TOrder, so the call binds to the abstract typed
            // overload rather than back to this method; the same holds for the other forwarding
            // methods in this region.
            return GetHolderInfo(typedOrder);
        }

        public List<List<NameValue>> GetDocumentHolderInfo(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return GetDocumentHolderInfo(typedOrder);
        }

        public string GetHolderIdentifierWithLabel(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return GetHolderIdentifierWithLabel(typedOrder);
        }

        public void UpdateHolderParameters<TParams>(Holder holder, TParams parameters)
        {
            if (!(holder is THolder typedHolder))
            {
                throw new InvalidOperationException("Only " + typeof(THolder).Name + " is supported");
            }
            // Only the holder is type-checked; the parameters are cast directly, so a wrong
            // parameter type throws InvalidCastException instead of the InvalidOperationException
            // above.
            UpdateHolderParameters(typedHolder, (THolderUpdateParameters)(object)parameters!);
        }

        public void ValidateHolderParameters<TParams>(Order order, TParams parameters, BusinessService business)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            ValidateHolderParameters(typedOrder, (THolderUpdateParameters)(object)parameters!, business);
        }

        public Order CreatePreApprovedOrder<TParams>(CertificateType certificateType, TParams request, BusinessService business)
        {
            if (!(certificateType is TCertificateType typedCertificateType))
            {
                throw new InvalidOperationException("Only " + typeof(TCertificateType).Name + " is supported");
            }
            // The certificate type is checked with a pattern, but the request is cast directly, so
            // a request of the wrong type throws InvalidCastException.
            return CreatePreApprovedOrder(typedCertificateType, (TCreatePreApprovedOrderRequest)(object)request!, business);
        }

        public void ReuseHolderParameters(Holder holder, Holder reusedHolder)
        {
            // Both holders must be THolder; if either one fails the check, the same exception is
            // thrown.
            if (!(holder is THolder typedHolder) || !(reusedHolder is THolder typedReusedHolder))
            {
                throw new InvalidOperationException("Only " + typeof(THolder).Name + " is supported");
            }
            ReuseHolderParameters(typedHolder, typedReusedHolder);
        }

        public string GetCertificateTypeDenominator(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return GetCertificateTypeDenominator(typedOrder);
        }

        public void UpdateCertificateType(CertificateType certificateType, CertificateTypeBaseRequest request)
        {
            if (!(certificateType is TCertificateType typedCertificateType))
            {
                throw new InvalidOperationException("Only " + typeof(TCertificateType).Name + " is supported");
            }
            UpdateCertificateType(typedCertificateType, request);
        }

        public void FillFromCsr(Order order, Csr csr)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            FillFromCsr(typedOrder, csr);
        }

        public PrepareCertificateIssuingResponse2 FillPrepareCertificateIssuingResponse(PrepareCertificateIssuingRequest request, Order order, PrepareCertificateIssuingResponse2 response)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            // The caller's response instance is passed on, and the filled response is returned.
            return FillPrepareCertificateIssuingResponse(request, typedOrder, response);
        }

        public string GetSubjectName(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return GetSubjectName(typedOrder);
        }

        public string GetSubjectIdentifierLabel(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return GetSubjectIdentifierLabel(typedOrder);
        }

        public string GetSubjectIdentifier(Order order)
        {
            if (!(order is TOrder typedOrder))
            {
                throw new InvalidOperationException("Only " + typeof(TOrder).Name + " is supported");
            }
            return GetSubjectIdentifier(typedOrder);
        }
        #endregion
    }
}
