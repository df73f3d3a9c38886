/*
 * Keeps the loaded ontology definitions and builds parameter objects from them. It remembers which
 * CV terms, units and user-defined names were used, so each can be listed once at the end. Callers
 * get the single shared instance, load the ontology CSV, and then call the AddCvParam and
 * GetOrCreate methods while filling containers. Afterwards, the GetUsed methods turn the
 * remembered entries into serializable term lists. Every cache is keyed by accession or name and
 * is never cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using System.Linq;
using ThermoAccess.Params;
using ThermoAccess.Serialization;

namespace ThermoAccess.Ontology;

public class ParamsManager
{
    
    public static String stringType = "xsd:string";
    public static String floatType = "xsd:float";
    public static String doubleType = "xsd:double";
    public static String booleanType = "xsd:boolean";

    public const string PSI_MS_ID = "psi_ms";
    public const string PSI_MS_NAME = "PSI Mass spectrometry";
    public const string PSI_MS_OBO_VERSION = "4.1.132";
    public const string PSI_MS_OBO_URI = "http://purl.obolibrary.org/obo/ms/psi-ms.obo";

    /// <summary>
    /// Created on the first GetParamsManager call. The constructor is private, so this is the only
    /// instance.
    /// </summary>
    private static ParamsManager _manager = null; 
    private readonly Dictionary<String, CvParamDef> _allCvParamDefs;

    private readonly Dictionary<String, CvParam> _cachedUsedCvParams;
    private readonly Dictionary<String, CvUnit> _cachedUsedCvUnits;
    private readonly Dictionary<String, UserParam> _cachedUserParams;
    private readonly Dictionary<String, UserText> _cachedUserTexts;

    
    public static ParamsManager GetParamsManager()
    {
        return _manager ?? (_manager = new ParamsManager());
    }

    private ParamsManager() {
        _allCvParamDefs = new Dictionary<string, CvParamDef>();
        _cachedUsedCvParams = new Dictionary<string, CvParam>();
        _cachedUsedCvUnits = new Dictionary<string, CvUnit>();
        _cachedUserParams = new Dictionary<string, UserParam>();
        _cachedUserTexts = new Dictionary<string, UserText>();
    }

    public int LoadOboCsvFile(String filePath) {

        int loadedCounter = 0;
        // The file is semicolon-delimited with no quote escaping, and missing columns raise no
        // error, so absent optional fields stay null.
        var config = new CsvConfiguration(CultureInfo.InvariantCulture) {
            Delimiter = ";",
            Mode = CsvMode.NoEscape,
            MissingFieldFound = null
        };

        using (var reader = new StreamReader(filePath))
        using (var csvReader = new CsvReader(reader, config))
        {
            foreach (var cvParamDef in csvReader.GetRecords<CvParamDef>())
            {
                // Dictionary.Add throws on a repeated accession. Loading the same file twice, or a
                // file with duplicate identifiers, therefore stops part way with an exception, and
                // the rows added before that point remain.
                _allCvParamDefs.Add(cvParamDef.GetAccession(), cvParamDef);
                loadedCounter++; 
            }

            return loadedCounter;
        }
    }

    private CvParamDef GetCvParamDefForAccession(String acc) {
        // Returns null for an unknown accession; the AddCvParam overloads then return false.
        return _allCvParamDefs.GetValueOrDefault(acc, null);
    }

    internal CvParamDef[] GetAllCvChild(String acc) {
        // Makes a linear scan over every loaded definition on each call. As a side effect, each
        // definition parses and caches its parent arrays.
        return _allCvParamDefs.Values.ToList().FindAll(cvDef => cvDef.IsChildOf(acc)).ToArray();
    }


    // Mapping & Building for non CV.
    
    public UserParam GetOrCreateUserParamForName(String name, String type, String value) {
        // A cached entry is reused: its value is overwritten and the type argument is ignored.
        // Because the same object is returned, any container that already holds it also sees the
        // new value.
        if (_cachedUserParams.TryGetValue(name, out var up)) {
            up.value = value;
            return up;
        } 

        UserParam userParam = new UserParam(name,
            value,
            type,
            null);
        _cachedUserParams.Add(name, userParam);
        return userParam; 
    }

    public UserText GetOrCreateUserTextForName(String name, String type, String value) {
        
        if (_cachedUserTexts.TryGetValue(name, out var up)) 
        {
            up.value = value;
            return up;
        }
        
        UserText userText = new UserText(name, type);
        // A null or empty value leaves the new text's value null. On a cache hit above, however,
        // the value is overwritten even when it is empty.
        if (!string.IsNullOrEmpty(value)) {
            userText.value = value;
        }
        _cachedUserTexts.Add(name, userText); 
        return userText;
    }

    public bool AddCvParam(ParamContainer container, String acc) {
        // GetParamsManager returns this same instance, so the lookup matches the other overloads.
        CvParamDef def = GetParamsManager().GetCvParamDefForAccession(acc);
        if (def!=null) {
            CvParam param = new CvParam(def.GetCvReference(), def.GetAccession(), def.termName);
            // Each call creates a new CvParam for the container. Only the first one per accession
            // is kept for GetUsedCvTerms.
            _cachedUsedCvParams.TryAdd(acc, param);
            container.cvParams.Add(param);
            return true;
        }
        return false;
    }

    public bool AddCvParam(ParamContainer container, String acc, String value) {
        CvParamDef def = GetCvParamDefForAccession(acc);
        if (def != null) {
            CvParam param = new CvParam(def.GetCvReference(), def.GetAccession(), def.termName);
            param.value = value;
            _cachedUsedCvParams.TryAdd(acc, param);
            container.cvParams.Add(param);
            return true;
        }
        return false;
    }

    public bool AddCvParam(ParamContainer container, String acc, String value, String unitAccession) {
        CvParamDef def = GetCvParamDefForAccession(acc);
        if (def != null) {
            CvParam param = new CvParam(def.GetCvReference(), def.GetAccession(), def.termName);
            param.value = value;
            // Current unit CvRef 
            CvParamDef unitDef = GetCvParamDefForAccession(unitAccession);
            if (unitDef == null) {
                return false;
            }
            // Units are recorded with the PSI-MS CV id, whatever prefix their accession has.
            _cachedUsedCvUnits.TryAdd(unitAccession, new CvUnit(unitAccession, unitDef.termName, PSI_MS_ID));
            param.unitCvRef = unitDef.GetCvReference();
            param.unitName = unitDef.termName;
            param.unitAccession = unitAccession;
            
            // If this accession was first added without a unit, the cached entry keeps no unit, so
            // GetUsedCvTerms reports none for it.
            _cachedUsedCvParams.TryAdd(acc, param);
            container.cvParams.Add(param);
            return true;
        }
        return false;
    }

    public List<CvTerm> GetUsedCvTerms() {
        // Produces one CvTerm per distinct accession, taken from the first CvParam cached for it.
        List<CvTerm> usedCvTerms = new List<CvTerm>(_cachedUsedCvParams.Count);
        foreach(CvParam cvParam in  _cachedUsedCvParams.Values) {
            usedCvTerms.Add(new CvTerm(cvParam.accession, cvParam.name, 
                cvParam.unitAccession, PSI_MS_ID));
        }
        return usedCvTerms;
    }

    public List<CvUnit> GetUsedCvUnits() {
        return _cachedUsedCvUnits.Values.ToList();
    }

    public List<UserTerm> GetUsedUserTerms() {
        
        // IDs are numbered from 1, texts first and then params, each in dictionary order. For
        // example, two texts and one param give IDs 1, 2 and 3. A name used both as a text and as
        // a param appears twice, with different IDs.
        int ntId = 1;
        List<UserTerm> usedUserTerms = new List<UserTerm>();

        foreach(UserText userText in _cachedUserTexts.Values) {
            usedUserTerms.Add( new UserTerm(ntId, userText.name, 
                null, userText.type));
            ntId ++;
        }
        foreach(UserParam userParam in _cachedUserParams.Values) {
            usedUserTerms.Add(new UserTerm(ntId, userParam.name, userParam.unitAccession, 
            userParam.type));
            ntId ++; 
        }

        return usedUserTerms;
    }
    
}

/// <summary>
/// Serializable entry for one user-defined name, with its running ID, its type and an optional unit
/// accession.
/// </summary>
public class UserTerm : ISerializable
{
    private readonly long _id;
    private readonly String _name;
    private readonly String? _unitAccession;
    private readonly String _type;

    public UserTerm(long id, String name, String? unitAccession, String type) {
        _id = id;
        _name = name;
        _unitAccession = unitAccession;
        _type = type;
    }

    /// <summary>
    /// The order is the 64-bit ID, name and type, then a flag and the unit accession only when it
    /// is non-null.
    /// </summary>
    public void Write(SerializationWriter writer) {
        writer.WriteInt64(_id);
        writer.WriteString(_name);
        writer.WriteString(_type);
        bool hasValue = _unitAccession != null;
        writer.WriteBoolean(hasValue);
        if (hasValue) {
            writer.WriteString(_unitAccession);
        }
    }

    public void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
