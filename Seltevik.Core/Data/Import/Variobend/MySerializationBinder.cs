/*
 * Resolves type names found in serialized profile data to local types during deserialization.
 * Known legacy names map directly to this library's types, and any other name is resolved by
 * assembly-qualified lookup and accepted only if IsPermittedType allows it; otherwise
 * deserialization stops with a SerializationException.
 */
using System.Runtime.Serialization;

namespace Seltevik.Core.Data.Import.Variobend;

public class MySerializationBinder : SerializationBinder
{
	public override Type BindToType ( string assemblyName, string typeName )
	{
		//Variobend
		if ( typeName == "Datenspeicher.Profil" )					return typeof(Profil);
		if ( typeName == "Datenspeicher.ProfilAbschnittArt" )		return typeof(ProfilAbschnittArt);
		if ( typeName == "Variobend.HMI.Util.Bender.FalzMode" )		return typeof(FalzMode);
		if ( typeName == "Datenspeicher.SimulationDrawing.BiegeSimulation" )	return typeof(BiegeSimulation);
		if ( typeName == "Datenspeicher.ProfileType" )				return typeof(ProfileType);
		if ( typeName == "Datenspeicher.SimulationDrawing.SimulationStep" )		return typeof(SimulationStep);
		if ( typeName == "Datenspeicher.ProfilKante" )				return typeof(ProfilKante);
		if ( typeName == "Datenspeicher.ProfilBogen" )				return typeof(ProfilBogen);
		if ( typeName == "Datenspeicher.ProfilAbschnitt" )			return typeof(ProfilAbschnitt);
		// Because exact names are tested first, they never reach this check; any other name
		// containing "Daten" or "HMI" together with "List" binds to List<SimulationStep>.
		if ( ( typeName.Contains ( "Daten" ) || typeName.Contains ( "HMI" ) ) && typeName.Contains ( "List" ) )	return typeof(List<SimulationStep>);
		if ( typeName == "Datenspeicher.SimulationDrawing.SimulationStepType" )	return typeof(SimulationStepType);
		if ( typeName == "Datenspeicher.BackGauge" ) return typeof(BackGauge);
		//New Contracts
		if ( typeName == "Contracts.Enums.ProfileType" ) return typeof(ProfileType);
		// A null result, meaning the type could not be resolved, is rejected just like a type that
		// is found but not permitted.
		var type = Type.GetType ( typeName + ", " + assemblyName );
		if ( type == null || !IsPermittedType ( type ) )
			throw new SerializationException ( $"Type '{typeName}' is not permitted in profile data." );
		return type;
	}

	private static bool IsPermittedType ( Type type )
	{
		// Arrays and closed generics are judged by their parts, so int[] passes because int is
		// primitive.
		if ( type.IsArray )
			return IsPermittedType ( type.GetElementType ()! );
		if ( type.IsGenericType && !type.IsGenericTypeDefinition )
		{
			if ( !IsPermittedType ( type.GetGenericTypeDefinition () ) ) return false;
			foreach ( var argument in type.GetGenericArguments () )
				if ( !IsPermittedType ( argument ) ) return false;
			return true;
		}
		if ( type.Namespace == typeof(MySerializationBinder).Namespace && type.Assembly == typeof(MySerializationBinder).Assembly )
			return true;
		// Beyond this library's own namespace, only core-library types qualify.
		if ( type.Assembly != typeof(object).Assembly )
			return false;
		if ( type.IsPrimitive || type.IsEnum || type == typeof(string) )
			return true;
		// This admits System value types such as DateTime or Guid.
		if ( type.Namespace == "System" && type.IsValueType )
			return true;
		return type.Namespace == "System.Collections.Generic";
	}
}
