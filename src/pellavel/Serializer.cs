/*
 * Writes an object to JSON together with its runtime type's full name and assembly name, so
 * Deserialize can rebuild that exact type without knowing it in advance. The output has the shape
 * {"type":"Namespace.Type, AssemblyName","value":{...}}. Fields are included as well as
 * properties. A null input gives null in both directions, and Deserialize throws when the named
 * type can't be found.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace pellavel
{
	public static class Serializer
	{
		static readonly JsonSerializerOptions m_options = new JsonSerializerOptions { IncludeFields = true, PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate };

		public static string Serialize_WithTypeName( object value )
		{
			if ( value == null )
				return null;

			Type type = value.GetType();
			JsonObject json = new JsonObject
			{
				[ "type" ] = type.FullName + ", " + type.Assembly.GetName().Name,
				[ "value" ] = JsonSerializer.SerializeToNode( value, type, m_options )
			};
			return json.ToJsonString();
		}

		public static object Deserialize( string data )
		{
			if ( data == null )
				return null;

			JsonNode json = JsonNode.Parse( data );
			Type type = Type.GetType( (string) json[ "type" ], true );
			return json[ "value" ].Deserialize( type, m_options );
		}
	}
}
