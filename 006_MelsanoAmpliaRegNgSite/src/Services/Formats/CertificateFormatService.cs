/*
 * Defines the per-certificate-format contract for untyped Order and Holder entities, and a generic
 * base that turns each untyped call into a typed one. Every public bridge method tests the runtime
 * type with a pattern match, downcasts, and calls the typed overload that a concrete format
 * implements. An entity of any other type throws InvalidOperationException. The parameter getters
 * add a second check on the typed result, so callers either get the format-specific parameters as
 * the class they asked for or an ApiException.
 */
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.AmpliaRegNg.Site.Services.Formats
{
    public interface ICertificateFormatService
    {
        TParams GetOrderParameters<TParams>(Order order) where TParams:class;
        TParams GetHolderParameters<TParams>(Holder holder) where TParams:class;
        CertificateParameters GetOrderCertificateParameters(Order order);
        Dictionary<string, StateModel> States { get; }
        Order GetSampleOrder();
        List<List<NameValue>> GetDocumentHolderInfo(Order order);
        string GetHolderIdentifierWithLabel(Order order);
        void ReuseHolderParameters(Holder holder, Holder reusedHolder);
        string GetCertificateTypeDenominator(Order order);
    }

    /// <summary>
    /// Concrete formats choose the entity subclasses and the four parameter types. Only TOrder and
    /// THolder are constrained, so the other type parameters can be any type.
    /// </summary>
    public abstract class TypedCertificateFormatService<TOrder, THolder, TOrderParameters, THolderParameters, TOrderCreationParameters, THolderUpdateParameters>
        : ICertificateFormatService
        where TOrder : Order
        where THolder : Holder
    {
        public TParams GetOrderParameters<TParams>(Order order)
            where TParams : class
        {
            if (order is TOrder typed)
            {
                // This call binds to the protected typed overload, because the generic overload
                // cannot infer TParams. The result must then be a TParams: asking for another
                // format's parameter class, or getting null back from the overload, ends in the
                // InternalServerError ApiException.
                if (GetOrderParameters(typed) is TParams result)
                {
                    return result;
                }

                throw new ApiException(ErrorCodes.InternalServerError,
                    $"Order {order.Number} has certificate format {order.CertificateFormat} which cannot be converted to {typeof(TParams).Name}");
            }

            throw new System.InvalidOperationException($"Only {typeof(TOrder).Name} is supported");
        }
        
        public TParams GetHolderParameters<TParams>(Holder holder)
            where TParams : class
        {
            if (holder is THolder typed)
            {
                // Holders get the same two-step check: the holder's runtime type picks the
                // overload, then the returned object must match TParams.
                if (GetHolderParameters(typed) is TParams result)
                {
                    return result;
                }

                throw new ApiException(ErrorCodes.InternalServerError,
                    $"Holder {holder.Id} has certificate format {holder.Order.CertificateFormat} which cannot be converted to {typeof(TParams).Name}");
            }

            throw new System.InvalidOperationException($"Only {typeof(THolder).Name} is supported");
        }

        public CertificateParameters GetOrderCertificateParameters(Order order)
        {
            if (order is TOrder typed)
            {
                return GetOrderCertificateParameters(typed);
            }

            throw new System.InvalidOperationException($"Only {typeof(TOrder).Name} is supported");
        }

        public List<List<NameValue>> GetDocumentHolderInfo(Order order)
        {
            if (order is TOrder typed)
            {
                return GetDocumentHolderInfo(typed);
            }

            throw new System.InvalidOperationException($"Only {typeof(TOrder).Name} is supported");
        }
        
        public string GetHolderIdentifierWithLabel(Order order)
        {
            if (order is TOrder typed)
            {
                return GetHolderIdentifierWithLabel(typed);
            }

            throw new System.InvalidOperationException($"Only {typeof(TOrder).Name} is supported");
        }

        public void ReuseHolderParameters(Holder holder, Holder reusedHolder)
        {
            // Both holders must be THolder. If either one is another type, nothing is copied and
            // the call throws.
            if (holder is THolder typedHolder && reusedHolder is THolder typedReused)
            {
                ReuseHolderParameters(typedHolder, typedReused);
            }
            else
            {
                throw new System.InvalidOperationException($"Only {typeof(THolder).Name} is supported");
            }
        }
        
        public string GetCertificateTypeDenominator(Order order)
        {
            if (order is TOrder typed)
            {
                return GetCertificateTypeDenominator(typed);
            }

            throw new System.InvalidOperationException($"Only {typeof(TOrder).Name} is supported");
        }
        

        /// <summary>
        /// The dictionary is keyed by string, and the orders controller sorts its values by Name
        /// before returning them.
        /// </summary>
        public abstract Dictionary<string, Api.Addresses.StateModel> States { get; }

        protected abstract TOrder CreateOrder(TOrderCreationParameters parameters);

        protected abstract void UpdateHolderParameters(THolder holder, THolderUpdateParameters parameters);

        /// <summary>
        /// These are reached through the bridge methods above only after the runtime type check, so
        /// implementations always receive an entity that is already cast.
        /// </summary>
        protected abstract TOrderParameters GetOrderParameters(TOrder order);
        protected abstract THolderParameters GetHolderParameters(THolder holder);
        protected abstract CertificateParameters GetOrderCertificateParameters(TOrder order);

        public abstract Order GetSampleOrder();
        public abstract List<List<NameValue>> GetDocumentHolderInfo(TOrder order);
        public abstract string GetHolderIdentifierWithLabel(TOrder order);
        protected abstract void ValidateHolderParameters(TOrder order, THolderUpdateParameters parameters, BusinessService business);
        public abstract void ReuseHolderParameters(THolder holder, THolder reusedHolder);
        /// <summary>
        /// The parameter is an order despite its name, and the public overload above passes the
        /// cast order to it.
        /// </summary>
        public abstract string GetCertificateTypeDenominator(TOrder certificateType);
    }
}
