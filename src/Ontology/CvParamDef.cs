/*
 * Maps one row of the ontology CSV to an object through CsvHelper column-name attributes. It
 * answers two questions about the term: which CV its accession belongs to, and whether it has a
 * given IsA parent. Both answers are computed on first call and cached in fields. The parent
 * columns hold several ;-separated entries that are kept as parallel arrays, where position i in
 * each array describes the same relation.
 */
using System;
using CsvHelper.Configuration.Attributes;

namespace ThermoAccess.Ontology;

/**
     * A class to POJOize a line of a .obo under csv format file 
     */
public class CvParamDef
{
    
    // *TermPK;Identifier;Term Name;Is-leaf;Definition;Synonyms;sameAs;part_of;Parent term type;Parent term name;Parent term ID;obsolete;AltTermId;retrieved_from
    [Name("Term_PK")] [Ignore] private string termPK { get; set; }
    [Name("Identifier")] public string identifier { get; set; }
    [Name("Term_Name")] public string termName { get; set; }
    [Name("Is_Leaf")] public bool isLeaf { get; set; }
    [Name("is_Obsolete")] public bool isObsolete { get; set; }
    [Name("Definition")] public string definition { get; set; }
        
    /// <summary>
    /// An optional column may be absent from the CSV. The property then stays null, and
    /// ParseParentData treats it as an empty list.
    /// </summary>
    [Name("Parent_term_type")][Optional] public string parentTermTypes { get; set; }
    [Name("Parent_term_name")][Optional] public string parentTermNames { get; set; }
    [Name("Parent_term_ID")] [Optional] public string parentTermIDs { get; set; }

    [Ignore] private string _cVReference;
    protected string[] parentTermTypesArray;
    protected string[] parentTermNamesArray;
    protected string[] parentTermIdsArray;


    public string GetAccession() 
    {
        return identifier;
    }


    /// <summary>
    /// Parses on the first call and caches the result. A malformed identifier throws on every call,
    /// because nothing gets cached.
    /// </summary>
    public string GetCvReference()
    {
        if (string.IsNullOrEmpty(_cVReference)) {
            ParseIdentifier();
        }

        return _cVReference;
    }
        
    // MS:1000133 -> MS
    private void ParseIdentifier()
    {
        if (string.IsNullOrEmpty(identifier)) {
            throw new ArgumentException(" Invalid CVParam Null Identifier ");
        }

        // Exactly one colon is required. MS:1000133 gives MS, while an identifier with no colon or
        // with two colons throws.
        string[] splitted = identifier.Split(':');
        if (splitted.Length != 2) {
            throw new ArgumentException(" Invalid CVParam Identifier: "+identifier+ " "); 
        }
        _cVReference = splitted[0];
    }
        
    public bool IsChildOf(string parentId) 
    {
        // A term with no parent IDs is never a child, and it skips parsing.
        if (string.IsNullOrEmpty(parentTermIDs)) {
            return false;
        }

        // The parent arrays are parsed once and reused on later calls.
        if (parentTermIdsArray == null) {
            ParseParentData();
        }

        for (var i = 0; i < parentTermTypesArray.Length; i++)
        {
            // Only IsA relations count, and the ID must match exactly. For example, types
            // "IsA;part_of" with IDs "MS:1000494;MS:1000443" make the term a child of MS:1000494
            // only.
            if (parentTermTypesArray[i].Equals("IsA") && parentTermIdsArray[i].Equals(parentId) ) {
                return true;
            }
        }

        return false;
    }

    // parentTermType : and split it would also allow to map SubsetProperty and other relations  
    private void ParseParentData()
    {
        parentTermTypesArray = parentTermTypes == null
            ? Array.Empty<string>()
            : parentTermTypes.Split(";");
        parentTermNamesArray = parentTermNames == null 
            ? Array.Empty<string>() 
            : parentTermNames.Split(";");
        parentTermIdsArray = parentTermIDs == null 
            ? Array.Empty<string>() 
            : parentTermIDs.Split(";");

        // The three lists must have equal lengths so that index i lines up across them; otherwise
        // parsing throws.
        if (parentTermTypesArray.Length != parentTermIdsArray.Length || 
            parentTermTypesArray.Length!=parentTermNamesArray.Length) {
            throw new Exception(" Error paring parent data for "+identifier);
        }
    }
    
}
