/*
 * Groups the CV parameters, user parameters and user texts attached to one described element, and
 * writes all three lists to the serializer stream.
 */
using System;
using System.Collections.Generic;
using ThermoAccess.Serialization;

namespace ThermoAccess.Params;

public class ParamContainer : ISerializable
{
    
    public List<CvParam> cvParams { get; set;}
    public List<UserParam> userParams { get; set;}
    public List<UserText> userTexts { get; set; }

    public ParamContainer() {
        cvParams = new List<CvParam>();
        userParams = new List<UserParam>();
        userTexts = new List<UserText>();
    }

    public bool HasParam() {
        return HasCvParam() || HasUserParam() || HasUserText();
    }

    public bool HasCvParam() {
        return cvParams.Count > 0;
    }

    public bool HasUserParam() {
        return userParams.Count > 0;
    }

    public bool HasUserText() {
        return userTexts.Count > 0;
    }

    /// <summary>
    /// Each list is preceded by a boolean, and an empty list writes only false with no list data.
    /// The reading side must follow the same order: cvParams, userParams, userTexts. The method is
    /// virtual, so a subclass can override it.
    /// </summary>
    public virtual void Write(SerializationWriter writer) {
        bool value = HasCvParam();
        writer.WriteBoolean(value);
        if (value) {
            writer.WriteSerializableList(cvParams);
        }

        value = HasUserParam();
        writer.WriteBoolean(value);
        if (value) {
            writer.WriteSerializableList(userParams);
        }

        value = HasUserText();
        writer.WriteBoolean(value);
        if (value) {
            writer.WriteSerializableList(userTexts);
        }
    }

    public virtual void Read(SerializationReader reader) {
        throw new NotImplementedException();
    }
}
