/*
 * Loads a saved object from disk and picks the reader from the file name's ending: gzip-compressed
 * XML, a password-protected zip archive, a binary Serializer file, or plain XML. For names ending
 * in "-enc", each archive entry is matched by a name suffix, extracted into one shared
 * MemoryStream and loaded with Serializer. Model collections read as the Alligator types are then
 * rebuilt as this namespace's types of the same name, by copying same-named properties through
 * reflection and rebuilding the named list fields element by element. When that conversion throws,
 * the same bytes are tried as XML and then as a typed Serializer load. Failures are logged with
 * WriteErrorLog, and most of them end in a null result.
 */
using Accord.IO;
using Accord.Statistics.Filters;
using Alligator;
using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Returns the loaded object as a plain object, so callers must cast it to the type they
        /// expect. The obj argument serves as a template on the XML paths, because every
        /// XmlSerializer here is built from obj.GetType(). On the plain XML and gzip paths a null
        /// obj therefore throws at GetType, which the outer catch turns into a message box and a
        /// null result. On the archive path, obj is returned unchanged when no entry name matches
        /// any known suffix.
        /// </summary>
        public static object DeSerializeObject(string filename, object obj)
        {
            // Every branch below sits inside this try, so any exception that no inner handler
            // catches ends in the catch at the bottom. That catch logs the error, shows the file
            // name and message to the user, and returns null. A caller therefore receives either a
            // loaded object or null, and never an exception from this method.
            try
            {
                // The extension test lowercases the name first, so "Data.GZ" and "data.gz" both
                // take this branch. The ".gz" test runs before the "-enc" test. A name such as
                // "x-enc.gz" is therefore read as gzip and not as an archive.
                if (filename.ToLower().EndsWith(".gz"))
                {
                    // The serializer expects XML whose root matches the runtime type of the
                    // caller's obj argument. If the compressed document holds another type,
                    // Deserialize throws InvalidOperationException and the outer catch handles it.
                    XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                    // FileShare.ReadWrite lets the read succeed while another handle has the same
                    // file open for reading or writing.
                    FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Disposing the GZipStream at the end of this using block also closes
                    // fileStream beneath it, because the two-argument constructor does not leave
                    // the inner stream open. No separate close of fileStream is needed on the
                    // success path.
                    using (GZipStream stream = new GZipStream(fileStream, CompressionMode.Decompress))
                    {
                        obj = xmlSerializer.Deserialize(stream);
                    }
                    return obj;
                }
                else if (filename.ToLower().EndsWith("-enc"))
                {
                    // This one MemoryStream receives the decrypted bytes of the matched entry.
                    // Every loader below rewinds it before reading, and the fallback loaders read
                    // it again from the start. Most branches close it in a finally block before
                    // they return. The using statement still disposes it when control leaves by
                    // any other path.
                    using (var stream = new MemoryStream())
                    {
                        // The archive password is the result of Encryption.SimpleDecrypt, called
                        // with the literal, auth twice and 0. The same password is given to every
                        // matched entry before extraction.
                        string Password = Encryption.SimpleDecrypt("ENCRYPTED_ARCHIVE_PASSWORD_PLACEHOLDER", auth, auth, 0);

                        // zip1 is declared outside the inner try so that the catch block further
                        // down and the finally of the ModelSet branch can dispose the archive. It
                        // stays null if ZipFile.Read throws before assigning it.
                        ZipFile zip1 = null;
                        try
                        {
                            // ZipFile.Read opens the archive in the DotNetZip format. A file that
                            // is not a zip archive throws here, and that exception reaches the e3
                            // handler. The e3 handler checks the message text to decide whether to
                            // fall back to a raw deflate read.
                            using (zip1 = ZipFile.Read(filename))
                            {
                                string zipcomment = zip1.Comment;
                                // Entries are visited in archive order, and the if/else chain
                                // tests suffixes from most to least specific. "models" must stay
                                // last among the model suffixes, because "plsmodels", "mlrmodels",
                                // "localmodels", "svmmodels", "pcamodels", "damodels" and
                                // "tmodels" all end with it. For example, "set.svmmodels" stops at
                                // the svmmodels branch and never reaches the ModelSet branch.
                                // Entries that match no suffix are skipped.
                                foreach (ZipEntry e in zip1)
                                {
                                    // Handles a collection of PLS models. The first entry that
                                    // reaches a return in this branch ends the whole method, so
                                    // any later entries in the archive are never read.
                                    if (e.FileName.ToLower().EndsWith("plsmodels"))
                                    {
                                        // DotNetZip needs the password on the entry before
                                        // Extract, or it cannot decrypt the entry's data. The
                                        // Encryption value is set next to it on each branch.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        // Extract writes the decrypted bytes at the stream's
                                        // current position and leaves the position at the end. The
                                        // Seek back to 0 is required, because without it
                                        // Serializer.Load would start reading at end-of-stream.
                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            // The data is loaded untyped into obj, so whatever
                                            // type was stored comes back as an object. The
                                            // conversion below depends on that object being an
                                            // ObservableCollection of Alligator.PLSModel.
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            // The as-cast yields null when the stored object is
                                            // some other type. The foreach below then throws
                                            // NullReferenceException, and the catch sends the
                                            // bytes down the XML and typed fallback paths.
                                            ObservableCollection<Alligator.PLSModel> objold = obj as ObservableCollection<Alligator.PLSModel>;
                                            ObservableCollection<PLSModel> objnew = new ObservableCollection<PLSModel>();
                                            Type t = objnew.GetType();
                                            // Each old model produces one new PLSModel. The new
                                            // models are appended in the same order, so index
                                            // positions match between the old and new collections.
                                            foreach (Alligator.PLSModel pm in objold)
                                            {
                                                PLSModel newpm = new PLSModel();
                                                // This is a name-matched copy over every pair of
                                                // public properties, so a model with 10 source and
                                                // 12 target properties costs 120 name comparisons.
                                                // Values are assigned as they are, without
                                                // recursion, so a property holding an object or a
                                                // list ends up pointing at the same instance in both
                                                // models.
                                                foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                {
                                                    foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                    {
                                                        // A property is copied only when the names are
                                                        // equal, the target has a setter and the source has
                                                        // a getter. When the value's type cannot be assigned
                                                        // to the target property's type, SetValue throws
                                                        // ArgumentException, and the whole collection then
                                                        // falls back to the catch below.
                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                        {
                                                            targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                        }
                                                    }
                                                }
                                                // Public fields are not reached by the property
                                                // copy, so the list-valued fields named here are
                                                // rebuilt one element at a time. Only the field
                                                // names tested below are handled. Any other field
                                                // keeps whatever value the new object's constructor
                                                // gave it.
                                                foreach (var prop in newpm.GetType().GetFields())
                                                {
                                                    if (prop.Name == "samples")
                                                    {
                                                        // pm.samples is iterated without a null check. A
                                                        // null samples list throws here and moves the whole
                                                        // load into the fallback catch.
                                                        foreach (Alligator.PCASample oldsample in pm.samples)
                                                        {
                                                            PCASample newsample = new PCASample();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                    }
                                                                }
                                                            }
                                                            // The Add call requires newpm.samples to be non-null
                                                            // right after construction, since nothing in this
                                                            // method creates the list.
                                                            newpm.samples.Add(newsample);
                                                        }
                                                    }
                                                    else if (prop.Name == "factors")
                                                    {
                                                        // Each factor is copied by its properties first. Its
                                                        // own samples and bs lists are then rebuilt, because
                                                        // they are fields as well.
                                                        foreach (Alligator.PLSFactor oldfac in pm.factors)
                                                        {
                                                            PLSFactor newfac = new PLSFactor();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldfac).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newfac.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newfac, sourceProperty.GetValue((object)oldfac));
                                                                    }
                                                                }
                                                            }
                                                            // This loop walks the fields of the old factor's
                                                            // type, while the outer loop walks the new model's
                                                            // fields. The nested lists are rebuilt only when the
                                                            // source type declares a field with that name.
                                                            foreach (var prop2 in ((object)oldfac).GetType().GetFields())
                                                            {
                                                                // A factor whose samples list is null is skipped
                                                                // here and keeps the new factor's own list as it is.
                                                                // This differs from the model-level samples loop,
                                                                // which has no such check.
                                                                if (prop2.Name == "samples" && oldfac.samples != null)
                                                                {
                                                                    foreach (Alligator.PCASample oldsample in oldfac.samples)
                                                                    {
                                                                        PCASample newsample = new PCASample();
                                                                        foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                        {
                                                                            foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                            {
                                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                                {
                                                                                    targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                                }
                                                                            }
                                                                        }
                                                                        newfac.samples.Add(newsample);
                                                                    }
                                                                }
                                                                // Both field checks are separate ifs, so the samples
                                                                // test and the bs test each run once per field. A
                                                                // field can only match one of the two names.
                                                                if (prop2.Name == "bs" && oldfac.bs != null)
                                                                {
                                                                    foreach (Alligator.PLSFactorBs oldb in oldfac.bs)
                                                                    {
                                                                        PLSFactorBs newb = new PLSFactorBs();
                                                                        foreach (PropertyInfo sourceProperty in ((object)oldb).GetType().GetProperties())
                                                                        {
                                                                            foreach (PropertyInfo targetProperty in newb.GetType().GetProperties())
                                                                            {
                                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                                {
                                                                                    targetProperty.SetValue((object)newb, sourceProperty.GetValue((object)oldb));
                                                                                }
                                                                            }
                                                                        }
                                                                        newfac.bs.Add(newb);
                                                                    }
                                                                }
                                                            }
                                                            // The factor is added only after its nested lists
                                                            // are filled. A reader of newpm.factors never sees a
                                                            // factor that is only partly built.
                                                            newpm.factors.Add(newfac);
                                                        }
                                                    }
                                                }
                                                objnew.Add(newpm);
                                            }
                                            // Returning from inside the using blocks disposes
                                            // stream and zip1 on the way out. No finally runs for
                                            // this return, because the finally belongs to the
                                            // catch's try.
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            // The failure is only logged before the fallbacks run,
                                            // so the user sees nothing unless the final fallback
                                            // also throws.
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                // The XML fallback builds its serializer from obj's
                                                // current runtime type. That type is the object
                                                // Serializer.Load produced if the load succeeded, or
                                                // the earlier value otherwise. If obj is null,
                                                // GetType throws and control moves to the e23
                                                // handler.
                                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                                // Rewinding is needed because the failed load left
                                                // the stream position somewhere inside the data.
                                                stream.Seek(0, SeekOrigin.Begin);
                                                obj = xmlSerializer.Deserialize(stream);
                                                return obj;
                                            }
                                            catch (Exception e23)
                                            {
                                                // The last fallback loads the bytes directly as the
                                                // new namespace's collection type. If this also
                                                // throws, the finally closes the stream and the
                                                // exception goes up to the e3 handler, which logs it
                                                // and returns null unless the message text matches.
                                                WriteErrorLog(e23.Message + "\n\n" + e23.StackTrace.ToString());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                // The generic overload returns the typed collection,
                                                // which is boxed to object for the common return
                                                // type.
                                                return (object)Serializer.Load<ObservableCollection<PLSModel>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                // The finally runs after either fallback returns, so
                                                // the stream is closed before the caller gets the
                                                // object.
                                                stream.Close();
                                            }
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("mlrmodels"))
                                    {
                                        // Handles a collection of MLR models, using the same
                                        // extract, untyped load, convert and fallback order as the
                                        // PLS branch.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            // If the stored object is not a collection of
                                            // Alligator.MLRModel, objold is null and the foreach
                                            // throws into the fallback path.
                                            ObservableCollection<Alligator.MLRModel> objold = obj as ObservableCollection<Alligator.MLRModel>;
                                            ObservableCollection<MLRModel> objnew = new ObservableCollection<MLRModel>();
                                            Type t = objnew.GetType();
                                            foreach (Alligator.MLRModel pm in objold)
                                            {
                                                MLRModel newpm = new MLRModel();
                                                foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                {
                                                    foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                    {
                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                        {
                                                            targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                        }
                                                    }
                                                }
                                                foreach (var prop in newpm.GetType().GetFields())
                                                {
                                                    // samples, terms and nrterms are tested with
                                                    // separate ifs, not else-if. Because a field has
                                                    // only one name, each field still triggers at most
                                                    // one rebuild.
                                                    if (prop.Name == "samples")
                                                    {
                                                        foreach (Alligator.PCASample oldsample in pm.samples)
                                                        {
                                                            PCASample newsample = new PCASample();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                    }
                                                                }
                                                            }
                                                            newpm.samples.Add(newsample);
                                                        }
                                                    }
                                                    if (prop.Name == "terms")
                                                    {
                                                        // pm.terms is enumerated without a null check, so a
                                                        // null terms list sends the load to the fallback
                                                        // catch.
                                                        foreach (Alligator.MLRTerm oldterm in pm.terms)
                                                        {
                                                            MLRTerm newterm = new MLRTerm();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldterm).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newterm.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newterm, sourceProperty.GetValue((object)oldterm));
                                                                    }
                                                                }
                                                            }
                                                            newpm.terms.Add(newterm);
                                                        }
                                                    }
                                                    if (prop.Name == "nrterms")
                                                    {
                                                        // nrterms elements are rebuilt as NRTerm instances.
                                                        // Only their properties are copied, so any
                                                        // list-valued fields inside a term are left as the
                                                        // new constructor sets them.
                                                        foreach (Alligator.NRTerm oldterm in pm.nrterms)
                                                        {
                                                            NRTerm newterm = new NRTerm();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldterm).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newterm.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newterm, sourceProperty.GetValue((object)oldterm));
                                                                    }
                                                                }
                                                            }
                                                            newpm.nrterms.Add(newterm);
                                                        }
                                                    }
                                                }
                                                objnew.Add(newpm);
                                            }
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                obj = xmlSerializer.Deserialize(stream);
                                                return obj;
                                            }
                                            catch (Exception e23)
                                            {
                                                WriteErrorLog(e23.Message + "\n\n" + e23.StackTrace.ToString());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                return (object)Serializer.Load<ObservableCollection<MLRModel>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                stream.Close();
                                            }
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("localmodels"))
                                    {
                                        // Handles a collection of LOCAL models and rebuilds both
                                        // the samples list and the submodels list.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            ObservableCollection<Alligator.LOCALModel> objold = obj as ObservableCollection<Alligator.LOCALModel>;
                                            ObservableCollection<LOCALModel> objnew = new ObservableCollection<LOCALModel>();
                                            Type t = objnew.GetType();
                                            foreach (Alligator.LOCALModel pm in objold)
                                            {
                                                LOCALModel newpm = new LOCALModel();
                                                foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                {
                                                    foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                    {
                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                        {
                                                            targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                        }
                                                    }
                                                }

                                                foreach (var prop in newpm.GetType().GetFields())
                                                {
                                                    if (prop.Name == "samples")
                                                    {

                                                        // pm.samples is enumerated without a null check, so
                                                        // a null list throws into the fallback catch, just
                                                        // as in the other branches.
                                                        foreach (Alligator.PCASample oldsample in pm.samples)
                                                        {
                                                            PCASample newsample = new PCASample();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                    }
                                                                }
                                                            }
                                                            newpm.samples.Add(newsample);
                                                        }
                                                    }
                                                    // Each submodel is copied only through its
                                                    // properties. Public fields inside LOCALSubmodel are
                                                    // not carried over.
                                                    if (prop.Name == "submodels")
                                                    {
                                                        foreach (Alligator.LOCALSubmodel oldsub in pm.submodels)
                                                        {
                                                            LOCALSubmodel newsub = new LOCALSubmodel();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsub).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsub.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsub, sourceProperty.GetValue((object)oldsub));
                                                                    }
                                                                }
                                                            }
                                                            newpm.submodels.Add(newsub);
                                                        }
                                                    }
                                                }
                                                objnew.Add(newpm);
                                            }
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                // Unlike the PLS and MLR branches, this fallback
                                                // stores its result in obj and returns only after
                                                // the finally. If the XML attempt throws, the typed
                                                // load below overwrites obj.
                                                obj = xmlSerializer.Deserialize(stream);
                                            }
                                            catch (Exception e23)
                                            {
                                                WriteErrorLog(e23.Message + "\n\n" + e23.StackTrace.ToString());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                obj = (object)Serializer.Load<ObservableCollection<LOCALModel>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                stream.Close();
                                            }
                                            // If both fallbacks throw, this return is never
                                            // reached. The exception from the typed load leaves
                                            // the finally and goes up to the e3 handler.
                                            return obj;
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("svmmodels"))
                                    {
                                        // Handles a collection of SVM models. It uses the same
                                        // two-level rebuild as the LOCAL branch, with SVMSubmodel
                                        // in place of LOCALSubmodel.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            ObservableCollection<Alligator.SVMModel> objold = obj as ObservableCollection<Alligator.SVMModel>;
                                            ObservableCollection<SVMModel> objnew = new ObservableCollection<SVMModel>();
                                            Type t = objnew.GetType();
                                            foreach (Alligator.SVMModel pm in objold)
                                            {
                                                SVMModel newpm = new SVMModel();
                                                foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                {
                                                    foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                    {
                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                        {
                                                            targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                        }
                                                    }
                                                }

                                                foreach (var prop in newpm.GetType().GetFields())
                                                {
                                                    if (prop.Name == "samples")
                                                    {

                                                        foreach (Alligator.PCASample oldsample in pm.samples)
                                                        {
                                                            PCASample newsample = new PCASample();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                    }
                                                                }
                                                            }
                                                            newpm.samples.Add(newsample);
                                                        }
                                                    }
                                                    else if (prop.Name == "submodels")
                                                    {
                                                        // The else-if means a field already matched as
                                                        // "samples" is not tested again. This has the same
                                                        // effect as the separate ifs in other branches,
                                                        // since field names are unique.
                                                        foreach (Alligator.SVMSubmodel oldsub in pm.submodels)
                                                        {
                                                            SVMSubmodel newsub = new SVMSubmodel();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsub).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsub.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsub, sourceProperty.GetValue((object)oldsub));
                                                                    }
                                                                }
                                                            }
                                                            newpm.submodels.Add(newsub);
                                                        }
                                                    }
                                                }
                                                objnew.Add(newpm);
                                            }
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                obj = xmlSerializer.Deserialize(stream);
                                            }
                                            catch (Exception e23)
                                            {
                                                WriteErrorLog(e23.Message + "\n\n" + e23.StackTrace.ToString());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                // The typed fallback's result replaces obj, which is
                                                // returned after the finally closes the stream.
                                                obj = (object)Serializer.Load<ObservableCollection<SVMModel>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                stream.Close();
                                            }
                                            return obj;
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("pcamodels"))
                                    {
                                        // Handles a collection of PCA models, rebuilding the
                                        // samples and factors lists.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            ObservableCollection<Alligator.PCAModel> objold = obj as ObservableCollection<Alligator.PCAModel>;
                                            ObservableCollection<PCAModel> objnew = new ObservableCollection<PCAModel>();
                                            Type t = objnew.GetType();
                                            foreach (Alligator.PCAModel pm in objold)
                                            {
                                                PCAModel newpm = new PCAModel();
                                                foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                {
                                                    foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                    {
                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                        {
                                                            targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                        }
                                                    }
                                                }
                                                foreach (var prop in newpm.GetType().GetFields())
                                                {
                                                    if (prop.Name == "samples")
                                                    {
                                                        foreach (Alligator.PCASample oldsample in pm.samples)
                                                        {
                                                            PCASample newsample = new PCASample();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                    }
                                                                }
                                                            }
                                                            newpm.samples.Add(newsample);
                                                        }
                                                    }
                                                    else if (prop.Name == "factors")
                                                    {
                                                        // PCA factors are copied only through their
                                                        // properties. Unlike PLS factors, no nested samples
                                                        // or bs fields are rebuilt here.
                                                        foreach (Alligator.PCAFactor oldfac in pm.factors)
                                                        {
                                                            PCAFactor newfac = new PCAFactor();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldfac).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newfac.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newfac, sourceProperty.GetValue((object)oldfac));
                                                                    }
                                                                }
                                                            }
                                                            newpm.factors.Add(newfac);
                                                        }
                                                    }
                                                }
                                                objnew.Add(newpm);
                                            }
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                obj = xmlSerializer.Deserialize(stream);
                                                return obj;
                                            }
                                            catch (Exception e23)
                                            {
                                                WriteErrorLog(e23.Message + "\n\n" + e23.StackTrace.ToString());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                return (object)Serializer.Load<ObservableCollection<PCAModel>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                stream.Close();
                                            }
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("damodels"))
                                    {
                                        // Handles a collection of DA models. Only the samples
                                        // field is rebuilt here, while the ModelSet branch below
                                        // also rebuilds l_pca and mcs for DA models. In this
                                        // branch those fields keep whatever the DAModel
                                        // constructor sets.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            ObservableCollection<Alligator.DAModel> objold = obj as ObservableCollection<Alligator.DAModel>;
                                            ObservableCollection<DAModel> objnew = new ObservableCollection<DAModel>();
                                            Type t = objnew.GetType();
                                            foreach (Alligator.DAModel pm in objold)
                                            {
                                                DAModel newpm = new DAModel();
                                                foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                {
                                                    foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                    {
                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                        {
                                                            targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                        }
                                                    }
                                                }
                                                // The field loop runs over all public fields of
                                                // DAModel but acts only on "samples". All other
                                                // fields are left alone.
                                                foreach (var prop in newpm.GetType().GetFields())
                                                {
                                                    if (prop.Name == "samples")
                                                    {
                                                        foreach (Alligator.PCASample oldsample in pm.samples)
                                                        {
                                                            PCASample newsample = new PCASample();
                                                            foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                    }
                                                                }
                                                            }
                                                            newpm.samples.Add(newsample);
                                                        }
                                                    }
                                                }
                                                objnew.Add(newpm);
                                            }
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                obj = xmlSerializer.Deserialize(stream);
                                                return obj;
                                            }
                                            catch (Exception e23)
                                            {
                                                WriteErrorLog(e23.Message + "\n\n" + e23.StackTrace.ToString());
                                                stream.Seek(0, SeekOrigin.Begin);
                                                // A failure here propagates after the finally closes
                                                // the stream and ends in the e3 handler.
                                                return (object)Serializer.Load<ObservableCollection<DAModel>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                stream.Close();
                                            }
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("tmodels"))
                                    {
                                        // TModel collections are loaded directly as the new type,
                                        // with no conversion and no fallback. The branch does not
                                        // return, so the loop continues to later entries, and obj
                                        // holds the last such load when the loop finishes.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        // A load failure here is not handled locally. It goes to
                                        // the e3 handler, which returns null unless the message
                                        // text matches one of its patterns.
                                        obj = (object)Serializer.Load<ObservableCollection<TModel>>(stream, SerializerCompression.None);
                                    }
                                    else if (e.FileName.ToLower().EndsWith("models"))
                                    {
                                        // Catch-all for any entry ending in "models" that no
                                        // earlier suffix matched. The stored object is expected to
                                        // be an Alligator.ModelSet that groups several kinds of
                                        // model.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;

                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        try
                                        {
                                            Serializer.Load<object>(stream, out obj, SerializerCompression.None);


                                            // A stored object of another type makes objold null.
                                            // The property loop below then throws
                                            // NullReferenceException at GetType, which moves the
                                            // load to the fallback catch.
                                            Alligator.ModelSet objold = obj as Alligator.ModelSet;

                                            ModelSet objnew = new ModelSet();
                                            Type t = objnew.GetType();
                                            // The top-level ModelSet properties are copied first.
                                            // The list fields are rebuilt next by type, so each
                                            // kind of model goes through its own conversion.
                                            foreach (PropertyInfo sourceProperty in ((object)objold).GetType().GetProperties())
                                            {
                                                foreach (PropertyInfo targetProperty in objnew.GetType().GetProperties())
                                                {
                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                    {
                                                        targetProperty.SetValue((object)objnew, sourceProperty.GetValue((object)objold));
                                                    }
                                                }
                                            }

                                            // Each known field name selects one rebuild block. A
                                            // ModelSet whose models, mlrmodels, localmodels,
                                            // svmmodels, calcmodels or pcamodels list is null
                                            // throws in that block, because only annmodels and
                                            // damodels are null-checked.
                                            foreach (var prop in objnew.GetType().GetFields())
                                            {
                                                if (prop.Name == "models")
                                                {
                                                    // PLS models inside a ModelSet go through the same
                                                    // rebuild as the standalone plsmodels branch,
                                                    // including factor samples and bs. Each one is
                                                    // appended to objnew.models.
                                                    foreach (Alligator.PLSModel pm in objold.models)
                                                    {
                                                        PLSModel newpm = new PLSModel();
                                                        foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                        {
                                                            foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                            {
                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                {
                                                                    targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                }
                                                            }
                                                        }
                                                        foreach (var prop2 in newpm.GetType().GetFields())
                                                        {
                                                            if (prop2.Name == "samples")
                                                            {
                                                                foreach (Alligator.PCASample oldsample in pm.samples)
                                                                {
                                                                    PCASample newsample = new PCASample();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.samples.Add(newsample);
                                                                }
                                                            }
                                                            else if (prop2.Name == "factors")
                                                            {
                                                                foreach (Alligator.PLSFactor oldfac in pm.factors)
                                                                {
                                                                    PLSFactor newfac = new PLSFactor();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldfac).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newfac.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newfac, sourceProperty.GetValue((object)oldfac));
                                                                            }
                                                                        }
                                                                    }
                                                                    // As in the standalone PLS branch, this loop walks
                                                                    // the old factor's fields so that null nested lists
                                                                    // can be skipped.
                                                                    foreach (var prop3 in ((object)oldfac).GetType().GetFields())
                                                                    {
                                                                        if (prop3.Name == "samples" && oldfac.samples != null)
                                                                        {
                                                                            foreach (Alligator.PCASample oldsample in oldfac.samples)
                                                                            {
                                                                                PCASample newsample = new PCASample();
                                                                                foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                                {
                                                                                    foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                                    {
                                                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                                        {
                                                                                            targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                                        }
                                                                                    }
                                                                                }
                                                                                newfac.samples.Add(newsample);
                                                                            }
                                                                        }
                                                                        if (prop3.Name == "bs" && oldfac.bs != null)
                                                                        {
                                                                            foreach (Alligator.PLSFactorBs oldb in oldfac.bs)
                                                                            {
                                                                                PLSFactorBs newb = new PLSFactorBs();
                                                                                foreach (PropertyInfo sourceProperty in ((object)oldb).GetType().GetProperties())
                                                                                {
                                                                                    foreach (PropertyInfo targetProperty in newb.GetType().GetProperties())
                                                                                    {
                                                                                        if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                                        {
                                                                                            targetProperty.SetValue((object)newb, sourceProperty.GetValue((object)oldb));
                                                                                        }
                                                                                    }
                                                                                }
                                                                                newfac.bs.Add(newb);
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.factors.Add(newfac);
                                                                }
                                                            }
                                                        }
                                                        // The Add requires objnew.models to exist after the
                                                        // ModelSet constructor, since this method never
                                                        // assigns the field.
                                                        objnew.models.Add(newpm);
                                                    }
                                                }
                                                else if (prop.Name == "mlrmodels")
                                                {
                                                    // MLR models are rebuilt with samples, terms and
                                                    // nrterms, matching the standalone mlrmodels branch.
                                                    foreach (Alligator.MLRModel pm in objold.mlrmodels)
                                                    {
                                                        MLRModel newpm = new MLRModel();
                                                        foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                        {
                                                            foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                            {
                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                {
                                                                    targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                }
                                                            }
                                                        }

                                                        foreach (var prop2 in newpm.GetType().GetFields())
                                                        {
                                                            if (prop2.Name == "samples")
                                                            {
                                                                foreach (Alligator.PCASample oldsample in pm.samples)
                                                                {
                                                                    PCASample newsample = new PCASample();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.samples.Add(newsample);
                                                                }
                                                            }
                                                            if (prop2.Name == "terms")
                                                            {
                                                                foreach (Alligator.MLRTerm oldterm in pm.terms)
                                                                {
                                                                    MLRTerm newterm = new MLRTerm();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldterm).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newterm.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newterm, sourceProperty.GetValue((object)oldterm));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.terms.Add(newterm);
                                                                }
                                                            }
                                                            if (prop2.Name == "nrterms")
                                                            {
                                                                foreach (Alligator.NRTerm oldterm in pm.nrterms)
                                                                {
                                                                    NRTerm newterm = new NRTerm();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldterm).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newterm.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newterm, sourceProperty.GetValue((object)oldterm));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.nrterms.Add(newterm);
                                                                }
                                                            }
                                                        }
                                                        objnew.mlrmodels.Add(newpm);
                                                    }
                                                }
                                                else if (prop.Name == "localmodels")
                                                {
                                                    // LOCAL models are rebuilt with samples and
                                                    // submodels, matching the standalone localmodels
                                                    // branch.
                                                    foreach (Alligator.LOCALModel pm in objold.localmodels)
                                                    {
                                                        LOCALModel newpm = new LOCALModel();
                                                        foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                        {
                                                            foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                            {
                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                {
                                                                    targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                }
                                                            }
                                                        }

                                                        foreach (var prop2 in newpm.GetType().GetFields())
                                                        {
                                                            if (prop2.Name == "samples")
                                                            {

                                                                foreach (Alligator.PCASample oldsample in pm.samples)
                                                                {
                                                                    PCASample newsample = new PCASample();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.samples.Add(newsample);
                                                                }
                                                            }
                                                            else if (prop2.Name == "submodels")
                                                            {
                                                                foreach (Alligator.LOCALSubmodel oldsub in pm.submodels)
                                                                {
                                                                    LOCALSubmodel newsub = new LOCALSubmodel();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsub).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsub.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsub, sourceProperty.GetValue((object)oldsub));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.submodels.Add(newsub);
                                                                }
                                                            }
                                                        }
                                                        objnew.localmodels.Add(newpm);
                                                    }
                                                }
                                                else if (prop.Name == "svmmodels")
                                                {
                                                    // SVM models are rebuilt with samples and submodels,
                                                    // matching the standalone svmmodels branch.
                                                    foreach (Alligator.SVMModel pm in objold.svmmodels)
                                                    {
                                                        SVMModel newpm = new SVMModel();
                                                        foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                        {
                                                            foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                            {
                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                {
                                                                    targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                }
                                                            }
                                                        }

                                                        foreach (var prop2 in newpm.GetType().GetFields())
                                                        {
                                                            if (prop2.Name == "samples")
                                                            {

                                                                foreach (Alligator.PCASample oldsample in pm.samples)
                                                                {
                                                                    PCASample newsample = new PCASample();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.samples.Add(newsample);
                                                                }
                                                            }
                                                            else if (prop2.Name == "submodels")
                                                            {
                                                                foreach (Alligator.SVMSubmodel oldsub in pm.submodels)
                                                                {
                                                                    SVMSubmodel newsub = new SVMSubmodel();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsub).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsub.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsub, sourceProperty.GetValue((object)oldsub));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.submodels.Add(newsub);
                                                                }
                                                            }
                                                        }
                                                        objnew.svmmodels.Add(newpm);
                                                    }
                                                }
                                                else if (prop.Name == "annmodels")
                                                {
                                                    // The annmodels list may be absent in stored sets,
                                                    // so a null list is skipped and objnew.annmodels
                                                    // stays as constructed.
                                                    if (objold.annmodels != null)
                                                    {
                                                        foreach (Alligator.ANNModel pm in objold.annmodels)
                                                        {
                                                            ANNModel newpm = new ANNModel();

                                                            foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                    }
                                                                }
                                                            }

                                                            // Only the samples field of each ANN model is
                                                            // rebuilt. Any other list field is left as the
                                                            // ANNModel constructor sets it.
                                                            foreach (var prop2 in newpm.GetType().GetFields())
                                                            {
                                                                if (prop2.Name == "samples")
                                                                {
                                                                    foreach (Alligator.PCASample oldsample in pm.samples)
                                                                    {
                                                                        PCASample newsample = new PCASample();
                                                                        foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                        {
                                                                            foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                            {
                                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                                {
                                                                                    targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                                }
                                                                            }
                                                                        }
                                                                        newpm.samples.Add(newsample);
                                                                    }
                                                                }
                                                            }
                                                            objnew.annmodels.Add(newpm);
                                                        }
                                                    }

                                                }
                                                else if (prop.Name == "calcmodels")
                                                {
                                                    // var is used because the element type comes from
                                                    // the stored set. Calc models get only the property
                                                    // copy, and none of their fields are rebuilt.
                                                    foreach (var pm in objold.calcmodels)
                                                    {
                                                        CalcModel newpm = new CalcModel();
                                                        foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                        {
                                                            foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                            {
                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                {
                                                                    targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                }
                                                            }
                                                        }
                                                        objnew.calcmodels.Add(newpm);
                                                    }
                                                }
                                                else if (prop.Name == "pcamodels")
                                                {
                                                    // PCA models inside a ModelSet also rebuild their
                                                    // constituents list, which the standalone pcamodels
                                                    // branch does not.
                                                    foreach (Alligator.PCAModel pm in objold.pcamodels)
                                                    {
                                                        PCAModel newpm = new PCAModel();
                                                        foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                        {
                                                            foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                            {
                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                {
                                                                    targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                }
                                                            }
                                                        }
                                                        foreach (var prop2 in newpm.GetType().GetFields())
                                                        {
                                                            // Each constituent is copied through its properties
                                                            // into a new Constituent, and the results keep the
                                                            // same order as the source.
                                                            if (prop2.Name == "constituents")
                                                            {
                                                                foreach (Alligator.Constituent oldconst in pm.constituents)
                                                                {
                                                                    Constituent newconst = new Constituent();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldconst).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newconst.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newconst, sourceProperty.GetValue((object)oldconst));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.constituents.Add(newconst);
                                                                }
                                                            }

                                                            else if (prop2.Name == "samples")
                                                            {
                                                                foreach (Alligator.PCASample oldsample in pm.samples)
                                                                {
                                                                    PCASample newsample = new PCASample();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                            }
                                                                        }
                                                                    }
                                                                    newpm.samples.Add(newsample);
                                                                }
                                                            }
                                                            else if (prop2.Name == "factors")
                                                            {
                                                                // As in the standalone branch, PCA factors are
                                                                // copied only through their properties.
                                                                foreach (Alligator.PCAFactor oldfac in pm.factors)
                                                                {
                                                                    PCAFactor newfac = new PCAFactor();
                                                                    foreach (PropertyInfo sourceProperty in ((object)oldfac).GetType().GetProperties())
                                                                    {
                                                                        foreach (PropertyInfo targetProperty in newfac.GetType().GetProperties())
                                                                        {
                                                                            if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                            {
                                                                                targetProperty.SetValue((object)newfac, sourceProperty.GetValue((object)oldfac));
                                                                            }
                                                                        }
                                                                    }

                                                                    newpm.factors.Add(newfac);
                                                                }
                                                            }
                                                        }
                                                        objnew.pcamodels.Add(newpm);
                                                    }
                                                }
                                                else if (prop.Name == "damodels")
                                                {
                                                    // The damodels list may be absent in stored sets, so
                                                    // a null list is skipped and objnew.damodels stays
                                                    // as constructed.
                                                    if (objold.damodels != null)
                                                    {
                                                        foreach (Alligator.DAModel pm in objold.damodels)
                                                        {
                                                            DAModel newpm = new DAModel();
                                                            foreach (PropertyInfo sourceProperty in ((object)pm).GetType().GetProperties())
                                                            {
                                                                foreach (PropertyInfo targetProperty in newpm.GetType().GetProperties())
                                                                {
                                                                    if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                    {
                                                                        targetProperty.SetValue((object)newpm, sourceProperty.GetValue((object)pm));
                                                                    }
                                                                }
                                                            }


                                                            foreach (var prop2 in newpm.GetType().GetFields())
                                                            {
                                                                if (prop2.Name == "samples")
                                                                {
                                                                    foreach (Alligator.PCASample oldsample in pm.samples)
                                                                    {
                                                                        PCASample newsample = new PCASample();
                                                                        foreach (PropertyInfo sourceProperty in ((object)oldsample).GetType().GetProperties())
                                                                        {
                                                                            foreach (PropertyInfo targetProperty in newsample.GetType().GetProperties())
                                                                            {
                                                                                if (targetProperty.Name == sourceProperty.Name && targetProperty.CanWrite && sourceProperty.CanRead)
                                                                                {
                                                                                    targetProperty.SetValue((object)newsample, sourceProperty.GetValue((object)oldsample));
                                                                                }
                                                                            }
                                                                        }
                                                                        newpm.samples.Add(newsample);
                                                                    }
                                                                }
                                                                else if (prop2.Name == "l_pca")
                                                                {
                                                                    // A fresh list replaces the new model's l_pca, but
                                                                    // the PrincipalComponentAnalysis objects in it are
                                                                    // the same instances as in the old model. They are
                                                                    // shared, not copied.
                                                                    newpm.l_pca = new List<Accord.Statistics.Analysis.PrincipalComponentAnalysis>();
                                                                    foreach (Accord.Statistics.Analysis.PrincipalComponentAnalysis other in pm.l_pca)
                                                                    {
                                                                        newpm.l_pca.Add(other);
                                                                    }
                                                                }
                                                                else if (prop2.Name == "mcs")
                                                                {
                                                                    // mcs is assigned by reference, so the old and new
                                                                    // DA models share that object.
                                                                    newpm.mcs = pm.mcs;
                                                                }
                                                            }
                                                            objnew.damodels.Add(newpm);
                                                        }
                                                    }
                                                }
                                            }
                                            // The converted ModelSet is returned. Disposing the
                                            // using blocks closes the stream and the archive.
                                            return objnew;
                                        }
                                        catch (Exception e2)
                                        {
                                            WriteErrorLog(e2.Message + "\n\n" + e2.StackTrace.ToString());
                                            try
                                            {
                                                stream.Seek(0, SeekOrigin.Begin);
                                                // Here the fallback loads the bytes as a collection
                                                // of ModelSet, not a single ModelSet, and there is
                                                // no XML attempt in this branch.
                                                return (object)Serializer.Load<ObservableCollection<ModelSet>>(stream, SerializerCompression.None);
                                            }
                                            catch (Exception e23)
                                            {
                                                // The message is stored in a local and not logged.
                                                // The load that follows repeats the one above, so if
                                                // it throws again, the exception leaves through the
                                                // finally to the e3 handler.
                                                string logtext4 = e23.Message;
                                                stream.Seek(0, SeekOrigin.Begin);
                                                return (object)Serializer.Load<ObservableCollection<ModelSet>>(stream, SerializerCompression.None);
                                            }
                                            finally
                                            {
                                                // This finally closes and disposes the stream and
                                                // disposes the archive, whichever fallback returned.
                                                stream.Close();
                                                stream.Dispose();
                                                if (zip1 != null) zip1.Dispose();
                                            }
                                        }
                                    }
                                    else if (e.FileName.ToLower().EndsWith("spectra"))
                                    {
                                        // Spectra entries are loaded directly as a Serie, with no
                                        // conversion. Like the tmodels branch, this does not
                                        // return, so a later matching entry replaces obj.
                                        e.Password = Password;
                                        e.Encryption = EncryptionAlgorithm.WinZipAes256;


                                        e.Extract(stream);
                                        stream.Seek(0, SeekOrigin.Begin);
                                        obj = (object)Serializer.Load<Serie>(stream, SerializerCompression.None);
                                    }
                                }
                            }
                            // Reached only when no branch returned. obj is then the last tmodels
                            // or spectra load, or the caller's original argument if no entry
                            // matched.
                            return obj;
                        }
                        catch (Exception e3)
                        {
                            // This handler receives failures from opening or reading the archive,
                            // and fallback exceptions that passed through the inner finally
                            // blocks. Unless the message text matches the patterns below, it logs
                            // the error and returns null without showing a message box.
                            WriteErrorLog(e3.Message + "\n\n" + e3.StackTrace.ToString());
                            // Disposing here releases the archive file before the raw deflate read
                            // below opens the same file again.
                            if (zip1 != null) zip1.Dispose();
                            // The test looks, without regard to case, for "not a valid binary" or
                            // "bad signature" in the exception message, the inner exception's
                            // message, or the inner exception's full text. Only those cases fall
                            // back to reading the whole file as deflate-compressed XML.
                            if (e3.Message.ToLower().Contains("not a valid binary") || (e3.InnerException != null && e3.InnerException.Message.ToLower().Contains("not a valid binary")) || e3.Message.ToLower().Contains("bad signature") || (e3.InnerException != null && (e3.InnerException.Message.ToLower().Contains("bad signature") || e3.InnerException.ToString().ToLower().Contains("bad signature"))))
                            {
                                stream.Dispose();
                                stream.Close();
                                // The serializer uses obj's runtime type as it stands here. That
                                // is the caller's template if nothing was loaded yet. A null obj
                                // throws, and the outer catch reports it to the user.
                                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                                FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                // Unlike the gzip branch, this reads a raw deflate stream with no
                                // gzip header. Disposing the DeflateStream also closes fileStream.
                                using (DeflateStream deflate = new DeflateStream(fileStream, CompressionMode.Decompress))
                                {
                                    obj = xmlSerializer.Deserialize(deflate);
                                }
                                return obj;
                            }
                            // Any other archive failure ends here with a null result, and the user
                            // sees nothing because the outer catch is not reached.
                            return null;
                        }
                    }
                }
                else if (filename.ToLower().EndsWith(".alligator"))
                {
                    // Binary files with this extension are loaded untyped and returned without
                    // conversion. A failure goes straight to the outer catch, which shows a
                    // message box.
                    Serializer.Load<object>(filename, out obj);
                    return obj;
                }
                else if (filename.ToLower().EndsWith(".tmodel"))
                {
                    // A .tmodel file is first tried as a binary Serializer file and then as plain
                    // XML.
                    try
                    {
                        Serializer.Load<object>(filename, out obj);
                        return obj;
                    }
                    catch (Exception ex2)
                    {
                        string logtext76 = ex2.Message;
                        // The XML fallback builds its serializer from obj as it stands after the
                        // failed binary load. If obj is null, GetType throws and the outer catch
                        // reports the error.
                        XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                        FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        // If Deserialize throws, the following Close is skipped and the outer
                        // catch takes over.
                        obj = xmlSerializer.Deserialize(fileStream);
                        fileStream.Close();
                        return obj;
                    }
                }
                else
                {
                    // Any name not matched above is read as uncompressed XML of obj's runtime
                    // type, so the caller's obj decides the expected root element.
                    XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                    FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    obj = xmlSerializer.Deserialize(fileStream);
                    // The stream is closed only after a successful Deserialize. When Deserialize
                    // throws, the outer catch takes over instead.
                    fileStream.Close();
                    return obj;
                }
            }
            catch (Exception ex)
            {
                // This is the final handler for every exception that escapes the branches. That
                // includes a null obj on the XML paths and missing or locked files.
                WriteErrorLog(ex.Message + "\n\n" + ex.StackTrace.ToString());
                // The user sees the file name and the exception message. The stack trace appears
                // only in the error log.
                MessageBox.Show("Reading: '" + filename + "' caused the following error:\r\n\r\n" + ex.Message);
                // Null tells the caller that nothing was loaded. Callers must check for it before
                // casting the result.
                return null;
            }
        }
    }
}
