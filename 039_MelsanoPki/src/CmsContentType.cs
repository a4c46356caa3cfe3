/*
 * Defines a fixed set of CMS content types, each pairing an OID with a display name. The set is
 * held as static instances that GetInstanceByOid searches. Equality and hashing rest on the OID
 * alone, so an instance found by lookup compares equal to the matching static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki
{
	/// <summary>
	/// Well know content types for CMS structures.
	/// </summary>
	public class CmsContentType
	{
		#region Standard content types
		/// <summary>
		/// id-data
		/// </summary>
		public static CmsContentType Data = new CmsContentType( Oids.DataContentType, "Data" );
		/// <summary>
		/// id-signedData
		/// </summary>
		public static CmsContentType SignedData = new CmsContentType( Oids.SignedDataContentType, "SignedData" );
		/// <summary>
		/// id-envelopedData
		/// </summary>
		public static CmsContentType EnvelopedData = new CmsContentType( Oids.EnvelopedDataContentType, "EnvelopedData" );
		/// <summary>
		/// id-digestedData
		/// </summary>
		public static CmsContentType DigestedData = new CmsContentType( Oids.DigestedDataContentType, "DigestedData" );
		/// <summary>
		/// id-encryptedData
		/// </summary>
		public static CmsContentType EncryptedData = new CmsContentType( Oids.EncryptedDataContentType, "EncryptedData" );
		/// <summary>
		/// id-ct-authData
		/// </summary>
		public static CmsContentType AuthenticatedData = new CmsContentType( Oids.AuthenticatedDataContentType, "AuthenticatedData" );
		/// <summary>
		/// id-ct-TSTInfo
		/// </summary>
		public static CmsContentType TstInfo = new CmsContentType( Oids.TstInfoContentType, "TSTInfo" );

		/// <summary>
		/// Static initializers run in text order, so this list must stay below the fields it lists;
		/// declared above them it would be filled with nulls. A new content type needs both its
		/// field and an entry here.
		/// </summary>
		private static List<CmsContentType> s_knownTypes = new CmsContentType[] {
			Data,
			SignedData,
			EnvelopedData,
			DigestedData,
			EncryptedData,
			AuthenticatedData,
			TstInfo
		}.ToList();
		#endregion

		private string m_oid;
		private string m_name;

		/// <summary>
		/// The constructor is private, so the only instances are the static fields above, and
		/// GetInstanceByOid can only return one of them.
		/// </summary>
		private CmsContentType( string oid, string name )
		{
			this.Oid = oid;
			this.Name = name;
		}

		/// <summary>
		/// Gets or sets the OID.
		/// </summary>
		/// 
		/// <value>The OID.</value>
		public string Oid
		{
			get { return m_oid; }
			private set { m_oid = value; }
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// 
		/// <value>The name.</value>
		public string Name
		{
			get { return m_name; }
			private set { m_name = value; }
		}

		/// <summary>
		/// Matches the dotted OID string with ordinal string equality. An OID outside the seven
		/// registered types throws instead of returning null.
		/// </summary>
		public static CmsContentType GetInstanceByOid( string oid )
		{
			var e = s_knownTypes.Find( x => x.Oid == oid );
			if( e == null )
				throw new System.Exception( "No registered CmsContentType for OID " + oid );

			return e;
		}

		public override bool Equals( object obj )
		{
			if( obj == null )
				return false;
			if( object.ReferenceEquals( this, obj ) )
				return true;

			if( !( obj is CmsContentType ) )
				return false;

			var other = (CmsContentType)obj;

			return this.Oid == other.Oid;
		}

		public bool Equals( CmsContentType other )
		{
			if( other == null )
				return false;
			if( object.ReferenceEquals( this, other ) )
				return true;

			return this.Oid == other.Oid;
		}

		/// <summary>
		/// Hashes the OID string, so instances that are equal by OID share a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			if( this.Oid == null )
				return base.GetHashCode();
			return this.Oid.GetHashCode();
		}
	}
}
