/*
 * Writes an object to disk in a format picked from the lower-cased file name ending. ".gz" gives
 * gzip-compressed XML, "-enc" gives a zip with one password-protected AES-256 entry plus a plain
 * "info" entry, ".alligator" goes through Accord's serializer, and any other name gives plain XML.
 * For "-enc" names, the application's model or spectra objects are first rebuilt as same-named
 * Alligator types by copying matching properties, then nested lists item by item. A
 * comma-separated summary of each model is built alongside for the archive. Exceptions are caught
 * and shown in a message box instead of reaching the caller.
 */
#pragma warning disable 1591

namespace GarteTix {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {

		/// <summary>
		/// SerializeObject
		/// </summary>
		public static void SerializeObject(string filename, object obj, int size) {
			// The extension tests run in order, so a name ending in "-enc.gz" is treated as gzip
			// XML, and a name matching none of the first three endings falls through to plain XML.
			// The size argument only decides whether sample lists (and, for PCA models inside a
			// model set, constituent lists) are carried into the "-enc" output. With size equal to
			// 1 they are rebuilt and added; with any other value those target lists are not filled
			// by this method.
			try {
				// ToLower makes the match case-insensitive, so a name such as "Data.GZ" also takes
				// this branch.
				if (filename.ToLower().EndsWith(".gz")) {
					// The serializer is built from the runtime type of obj, not a declared type,
					// so the object is written with the members of its actual class.
					System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(obj.GetType());
					System.IO.FileStream fs;
					fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
					// leaveOpen is false, so disposing the GZipStream at the end of the using
					// block also closes the FileStream fs beneath it.
					using (System.IO.Compression.GZipStream s =
						new System.IO.Compression.GZipStream(fs,
							 System.IO.Compression.CompressionMode.Compress, false)) {
						x.Serialize(s, obj);
						// Flushing and closing the gzip stream pushes the last compressed bytes
						// and the gzip footer through to the file.
						s.Flush();
						s.Close();
					}
				} else if (filename.ToLower().EndsWith("-enc")) {
					// This inner try catches any failure while converting, serializing or zipping.
					// Because its catch does not rethrow, those errors are logged and shown here
					// and never reach the outer handler.
					try {
						// m collects the serialized payload for the protected zip entry. If the
						// name ends in "-enc" but matches none of the suffixes below, m stays
						// empty and the archive is still written, with only the header line in
						// info.
						System.IO.MemoryStream m = new System.IO.MemoryStream();
						// readme starts as a CSV header line. Each model-collection branch appends
						// one row per model, and the spectra branch replaces it with a single
						// line.
						string readme = ""
							+ "Constituent, description, created, model type, licensed to, valid until, target, owner\n";
						// Suffix tests run from most specific to least. The "plsmodels-enc",
						// "mlrmodels-enc" and similar names are checked before ".models-enc",
						// which needs a period directly before "models" and so does not catch
						// them.
						if (filename.ToLower().EndsWith("plsmodels-enc")) {
							// The as cast yields null when obj is some other type; the foreach
							// below then throws and the inner catch reports it.
							System.Collections.ObjectModel.ObservableCollection<PLSModel> mos = 
								obj as System.Collections.ObjectModel.ObservableCollection<PLSModel>;
							System.Collections.ObjectModel.ObservableCollection<Alligator.PLSModel> plsmodels =
								new System.Collections.ObjectModel.ObservableCollection<Alligator.PLSModel>();
							System.Type t = plsmodels.GetType();
							foreach (var mo in mos) {
								// Each target model is constructed from the source model's Nw, and
								// its properties are overwritten afterwards.
								Alligator.PLSModel plsmodel = new Alligator.PLSModel(mo.Nw);
								// This is a shallow property copy. For every readable property of
								// the source, the writable property of the target with the same
								// name receives the value. Properties with no namesake are
								// skipped, and a namesake whose type cannot accept the value makes
								// SetValue throw, which ends the whole save in the inner catch.
								// The same pattern repeats for every object rebuilt below.
								foreach (System.Reflection.PropertyInfo pi1 in mo.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in plsmodel.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(plsmodel, pi1.GetValue(mo));
										}
									}
								}
								// Nested lists are handled by scanning the target type's public
								// fields by name. Only fields named "samples" and "factors" are
								// rebuilt here, each item converted to its Alligator counterpart
								// and appended; any other public field is not touched by this
								// loop.
								foreach (System.Reflection.FieldInfo fi1 in plsmodel.GetType().GetFields()) {
									// With size other than 1 the samples are left out of the
									// export. A null source samples list is also skipped rather
									// than iterated.
									if (fi1.Name == "samples" && size == 1) {
										if (mo.samples != null) {
											foreach (var sample in mo.samples) {
												// Each rebuilt sample is constructed with mos.Count,
												// the number of models in the collection being
												// exported, as its argument.
												Alligator.PCASample newsample = new Alligator.PCASample(mos.Count);
												foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
													foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
														if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
															pi2.SetValue(newsample, pi1.GetValue(sample));
														}
													}
												}
												// Adding relies on the target model's samples list
												// already existing once the model has been
												// constructed.
												plsmodel.samples.Add(newsample);
											}
										}
									} else if (fi1.Name == "factors") {
										// Each factor is rebuilt as a PLSFactor of the model's Nw.
										// Its samples and bs lists are then rebuilt before the
										// factor is attached.
										foreach (var factor in mo.factors) {
											Alligator.PLSFactor newfactor = new Alligator.PLSFactor(mo.Nw);
											foreach (System.Reflection.PropertyInfo pi1 in factor.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in newfactor.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(newfactor, pi1.GetValue(factor));
													}
												}
											}
											// This scan reads the fields of the source factor's
											// type, so samples and bs are rebuilt only when the
											// source declares public fields with those names.
											foreach (System.Reflection.FieldInfo fi2 in factor.GetType().GetFields()) {
												if (fi2.Name == "samples" && size == 1) {
													if (factor.samples != null) {
														foreach (var sample in factor.samples) {
															// Factor samples are constructed from the source
															// sample's Labs.Length, unlike model samples, which
															// use the model count.
															Alligator.PCASample newsample = new Alligator.PCASample(sample.Labs.Length);
															foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
																foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
																	if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																		pi2.SetValue(newsample, pi1.GetValue(sample));
																	}
																}
															}
															newfactor.samples.Add(newsample);
														}
													}
												}
												// Each bs entry is rebuilt as a PLSFactorBs sized
												// from the parent model's Eqa_nw.
												if (fi2.Name == "bs") {
													foreach (var b in factor.bs) {
														Alligator.PLSFactorBs newb = new Alligator.PLSFactorBs(mo.Eqa_nw);
														foreach (System.Reflection.PropertyInfo pi1 in b.GetType().GetProperties()) {
															foreach (System.Reflection.PropertyInfo pi2 in newb.GetType().GetProperties()) {
																if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																	pi2.SetValue(newb, pi1.GetValue(b));
																}
															}
														}
														newfactor.bs.Add(newb);
													}
												}
											}
											// The factor is added only after its samples and bs
											// have been filled.
											plsmodel.factors.Add(newfactor);
										}
									}
								}
								plsmodels.Add(plsmodel);
							}
							// Accord's serializer writes the whole rebuilt collection into the
							// memory stream. Rewinding to position 0 lets the zip read the payload
							// from its start when the archive is saved.
							Accord.IO.Serializer.Save(plsmodels, m);
							m.Flush();
							m.Position = 0;
							// The summary rows come from the original collection, not the rebuilt
							// copy, so they use the source models' key and Owner values.
							var tmpmodels = obj as System.Collections.ObjectModel.ObservableCollection<PLSModel>;
							foreach (var model in tmpmodels) {
								// key and Owner are each passed through Encryption.SimpleDecrypt,
								// with auth as both extra arguments, and split on periods. The
								// first two license parts are rejoined with a period, and the
								// third part fills its own column; for a license result "a.b.c"
								// the row gets "a.b" and "c". The owner column joins its first two
								// parts the same way.
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								// When both leading license parts are empty, the license column
								// shows "free.model" instead.
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								// The row follows the header's order: name, description, creation
								// time as yyyyMMdd-HHmmss, the fixed type label, license, third
								// license part, Mn, then owner, ending in a newline.
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "PLS, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
						} else if (filename.ToLower().EndsWith("mlrmodels-enc")) {
							// The MLR branch follows the PLS pattern, except that its nested lists
							// are samples, terms and nrterms, and the samples list is iterated
							// without a null check.
							System.Collections.ObjectModel.ObservableCollection<MLRModel> mos = 
								obj as System.Collections.ObjectModel.ObservableCollection<MLRModel>;
							System.Collections.ObjectModel.ObservableCollection<Alligator.MLRModel> mlrmodels =
								new System.Collections.ObjectModel.ObservableCollection<Alligator.MLRModel>();
							System.Type t = mlrmodels.GetType();
							foreach (var mo in mos) {
								Alligator.MLRModel mlrmodel = new Alligator.MLRModel(mo.Nw);
								foreach (System.Reflection.PropertyInfo pi1 in mo.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in mlrmodel.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(mlrmodel, pi1.GetValue(mo));
										}
									}
								}
								foreach (System.Reflection.FieldInfo fi1 in mlrmodel.GetType().GetFields()) {
									// With size equal to 1, each sample is rebuilt with mos.Count
									// as its constructor argument, as in the PLS branch.
									if (fi1.Name == "samples" && size == 1) {
										foreach (var sample in mo.samples) {
											Alligator.PCASample newsample = new Alligator.PCASample(mos.Count);
											foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(newsample, pi1.GetValue(sample));
													}
												}
											}
											mlrmodel.samples.Add(newsample);
										}
									} else if (fi1.Name == "terms") {
										// Terms and nrterms are rebuilt with parameterless
										// constructors and the property copy alone; they have no
										// further nested lists here.
										foreach (var term in mo.terms) {
											Alligator.MLRTerm mlrterm = new Alligator.MLRTerm();
											foreach (System.Reflection.PropertyInfo pi1 in term.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in mlrterm.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(mlrterm, pi1.GetValue(term));
													}
												}
											}
											mlrmodel.terms.Add(mlrterm);
										}
									} else if (fi1.Name == "nrterms") {
										foreach (var term in mo.nrterms) {
											Alligator.NRTerm nrterm = new Alligator.NRTerm();
											foreach (System.Reflection.PropertyInfo pi1 in term.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in nrterm.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(nrterm, pi1.GetValue(term));
													}
												}
											}
											mlrmodel.nrterms.Add(nrterm);
										}
									}
								}
								mlrmodels.Add(mlrmodel);
							}
							// This is the same serialize-and-rewind step as the PLS branch,
							// followed by summary rows labelled MLR.
							Accord.IO.Serializer.Save(mlrmodels, m);
							m.Flush();
							m.Position = 0;
							var tmpmodels = obj as System.Collections.ObjectModel.ObservableCollection<MLRModel>;
							foreach (var model in tmpmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "MLR, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
						} else if (filename.ToLower().EndsWith("localmodels-enc")) {
							// In the LOCAL branch the target model takes both Ns and Nw from the
							// source, and its nested lists are samples and submodels.
							System.Collections.ObjectModel.ObservableCollection<LOCALModel> mos =
								obj as System.Collections.ObjectModel.ObservableCollection<LOCALModel>;
							System.Collections.ObjectModel.ObservableCollection<Alligator.LOCALModel> localmodels =
								new System.Collections.ObjectModel.ObservableCollection<Alligator.LOCALModel>();
							System.Type t = localmodels.GetType();
							foreach (var mo in mos) {
								Alligator.LOCALModel localmodel = new Alligator.LOCALModel(mo.Ns, mo.Nw);
								foreach (System.Reflection.PropertyInfo pi1 in mo.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in localmodel.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(localmodel, pi1.GetValue(mo));
										}
									}
								}
								foreach (System.Reflection.FieldInfo fi1 in localmodel.GetType().GetFields()) {
									if (fi1.Name == "samples" && size == 1) {
										foreach (var sample in mo.samples) {
											Alligator.PCASample newsample = new Alligator.PCASample(mos.Count);
											foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(newsample, pi1.GetValue(sample));
													}
												}
											}
											localmodel.samples.Add(newsample);
										}
									} else if (fi1.Name == "submodels") {
										// Submodels are rebuilt with a parameterless LOCALSubmodel
										// and the property copy, whatever the value of size.
										foreach (var submodel in mo.submodels) {
											Alligator.LOCALSubmodel localsubmodel = new Alligator.LOCALSubmodel();
											foreach (System.Reflection.PropertyInfo pi1 in submodel.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in localsubmodel.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(localsubmodel, pi1.GetValue(submodel));
													}
												}
											}
											localmodel.submodels.Add(localsubmodel);
										}
									}
								}
								localmodels.Add(localmodel);
							}
							Accord.IO.Serializer.Save(localmodels, m);
							m.Flush();
							m.Position = 0;
							var tmpmodels = obj as System.Collections.ObjectModel.ObservableCollection<LOCALModel>;
							foreach (var model in tmpmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "LOCAL, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
						} else if (filename.ToLower().EndsWith("svmmodels-enc")) {
							// The SVM branch mirrors LOCAL: samples are rebuilt only when size is
							// 1, and submodels are always rebuilt as SVMSubmodel.
							System.Collections.ObjectModel.ObservableCollection<SVMModel> mos =
								obj as System.Collections.ObjectModel.ObservableCollection<SVMModel>;
							System.Collections.ObjectModel.ObservableCollection<Alligator.SVMModel> svmmodels =
								new System.Collections.ObjectModel.ObservableCollection<Alligator.SVMModel>();
							System.Type t = svmmodels.GetType();
							foreach (var mo in mos) {
								Alligator.SVMModel svmmodel = new Alligator.SVMModel(mo.Nw);
								foreach (System.Reflection.PropertyInfo pi1 in mo.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in svmmodel.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(svmmodel, pi1.GetValue(mo));
										}
									}
								}
								foreach (System.Reflection.FieldInfo fi1 in svmmodel.GetType().GetFields()) {
									if (fi1.Name == "samples" && size == 1) {
										foreach (var sample in mo.samples) {
											Alligator.PCASample newsample = new Alligator.PCASample(mos.Count);
											foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(newsample, pi1.GetValue(sample));
													}
												}
											}
											svmmodel.samples.Add(newsample);
										}
									} else if (fi1.Name == "submodels") {
										foreach (var submodel in mo.submodels) {
											Alligator.SVMSubmodel svmsubmodel = new Alligator.SVMSubmodel();
											foreach (System.Reflection.PropertyInfo pi1 in submodel.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in svmsubmodel.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(svmsubmodel, pi1.GetValue(submodel));
													}
												}
											}
											svmmodel.submodels.Add(svmsubmodel);
										}
									}
								}
								svmmodels.Add(svmmodel);
							}
							Accord.IO.Serializer.Save(svmmodels, m);
							m.Flush();
							m.Position = 0;
							var tmpmodels = obj as System.Collections.ObjectModel.ObservableCollection<SVMModel>;
							foreach (var model in tmpmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "SVM, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
						} else if (filename.ToLower().EndsWith("pcamodels-enc")) {
							// In the PCA branch, samples are rebuilt only when size is 1 and are
							// built with pcamodels.Count. Factors are rebuilt as PCAFactor of the
							// model's Nw and have no nested lists of their own.
							System.Collections.ObjectModel.ObservableCollection<PCAModel> pcamodels = 
								obj as System.Collections.ObjectModel.ObservableCollection<PCAModel>;
							System.Collections.ObjectModel.ObservableCollection<Alligator.PCAModel> allpcamodels =
								new System.Collections.ObjectModel.ObservableCollection<Alligator.PCAModel>();
							System.Type t = allpcamodels.GetType();
							foreach (var pcamodel in pcamodels) {
								Alligator.PCAModel allpcamodel = new Alligator.PCAModel(pcamodel.Nw);
								foreach (System.Reflection.PropertyInfo pi1 in pcamodel.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in allpcamodel.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(allpcamodel, pi1.GetValue(pcamodel));
										}
									}
								}
								foreach (System.Reflection.FieldInfo fi1 in allpcamodel.GetType().GetFields()) {
									if (fi1.Name == "samples" && size == 1) {
										foreach (var sample in pcamodel.samples) {
											Alligator.PCASample newsample = new Alligator.PCASample(pcamodels.Count);
											foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(newsample, pi1.GetValue(sample));
													}
												}
											}
											allpcamodel.samples.Add(newsample);
										}
									} else if (fi1.Name == "factors") {
										foreach (var factor in pcamodel.factors) {
											Alligator.PCAFactor newfactor = new Alligator.PCAFactor(pcamodel.Nw);
											foreach (System.Reflection.PropertyInfo pi1 in factor.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in newfactor.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(newfactor, pi1.GetValue(factor));
													}
												}
											}
											allpcamodel.factors.Add(newfactor);
										}
									}
								}
								allpcamodels.Add(allpcamodel);
							}
							Accord.IO.Serializer.Save(allpcamodels, m);
							m.Flush();
							m.Position = 0;
							var tmpmodels = obj as System.Collections.ObjectModel.ObservableCollection<PCAModel>;
							foreach (var model in tmpmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "PCA, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
						} else if (filename.ToLower().EndsWith(".models-enc")) {
							// In the model-set branch, the set's own properties are copied first.
							// Then each public field of the target set is matched by name to one
							// of the model lists, and every model in that list is rebuilt much as
							// in the single-type branches above. The whole set is serialized once
							// at the end.
							ModelSet iMS = obj as ModelSet;
							Alligator.ModelSet mos = new Alligator.ModelSet();
							System.Type t = mos.GetType();
							foreach (System.Reflection.PropertyInfo pi1 in iMS.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in mos.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(mos, pi1.GetValue(iMS));
										}
									}
							}
							// A list is rebuilt only if Alligator.ModelSet declares a public field
							// with exactly that name. Each arm fills a different list, so the
							// order of the fields does not change the result.
							foreach (System.Reflection.FieldInfo fi1 in mos.GetType().GetFields()) {
								if (fi1.Name == "models") {
									foreach (var model in iMS.models) {
										// PLS models inside a set construct their samples from
										// model.Nw, not from a collection count as in the
										// standalone PLS branch.
										Alligator.PLSModel mo = new Alligator.PLSModel(model.Nw);
										foreach (System.Reflection.PropertyInfo pi1 in model.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in mo.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(mo, pi1.GetValue(model));
												}
											}
										}
										foreach (System.Reflection.FieldInfo fi2 in mo.GetType().GetFields()) {
											// Samples here are iterated without a null check, so
											// when size is 1 the source model needs a samples
											// list.
											if (fi2.Name == "samples" && size == 1) {
												foreach (var sample in model.samples) {
													Alligator.PCASample newsample = new Alligator.PCASample(model.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newsample, pi1.GetValue(sample));
															}
														}
													}
													mo.samples.Add(newsample);
												}
											} else if (fi2.Name == "factors") {
												foreach (var factor in model.factors) {
													Alligator.PLSFactor newfactor = new Alligator.PLSFactor(model.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in factor.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newfactor.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newfactor, pi1.GetValue(factor));
															}
														}
													}
													// Unlike the standalone PLS branch, this scan reads
													// the fields of the new PLSFactor, and samples and
													// bs are exclusive arms of one if-else chain.
													foreach (System.Reflection.FieldInfo fi3 in newfactor.GetType().GetFields()) {
														if (fi3.Name == "samples" && size == 1) {
															if (factor.samples != null) {
																foreach (var sample in factor.samples) {
																	Alligator.PCASample newsample = new Alligator.PCASample(sample.Labs.Length);
																	foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
																		foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
																			if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																				pi2.SetValue(newsample, pi1.GetValue(sample));
																			}
																		}
																	}
																	newfactor.samples.Add(newsample);
																}
															}
														} else if (fi3.Name == "bs") {
															foreach (var b in factor.bs) {
																// The parent model's Eqa_nw sizes each rebuilt
																// PLSFactorBs.
																Alligator.PLSFactorBs newb = new Alligator.PLSFactorBs(model.Eqa_nw);
																foreach (System.Reflection.PropertyInfo pi1 in b.GetType().GetProperties()) {
																	foreach (System.Reflection.PropertyInfo pi2 in newb.GetType().GetProperties()) {
																		if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																			pi2.SetValue(newb, pi1.GetValue(b));
																		}
																	}
																}
																newfactor.bs.Add(newb);
															}
														}
													}
													mo.factors.Add(newfactor);
												}
											}
										}
										mos.models.Add(mo);
									}
								} else if (fi1.Name == "mlrmodels") {
									foreach (var mlrmodel in iMS.mlrmodels) {
										// MLR models in a set follow the standalone MLR branch,
										// except that their samples are built from mlrmodel.Nw.
										Alligator.MLRModel mlrmo = new Alligator.MLRModel(mlrmodel.Nw);
										foreach (System.Reflection.PropertyInfo pi1 in mlrmodel.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in mlrmo.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(mlrmo, pi1.GetValue(mlrmodel));
												}
											}
										}
										foreach (System.Reflection.FieldInfo fi3 in mlrmo.GetType().GetFields()) {
											if (fi3.Name == "samples" && size == 1) {
												foreach (var sample in mlrmodel.samples) {
													Alligator.PCASample newsample = new Alligator.PCASample(mlrmodel.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newsample, pi1.GetValue(sample));
															}
														}
													}
													mlrmo.samples.Add(newsample);
												}
											} else if (fi3.Name == "terms") {
												foreach (var term in mlrmodel.terms) {
													Alligator.MLRTerm mlrterm = new Alligator.MLRTerm();
													foreach (System.Reflection.PropertyInfo pi1 in term.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in mlrterm.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(mlrterm, pi1.GetValue(term));
															}
														}
													}
													mlrmo.terms.Add(mlrterm);
												}
											} else if (fi3.Name == "nrterms") {
												foreach (var term in mlrmodel.nrterms) {
													Alligator.NRTerm nrterm = new Alligator.NRTerm();
													foreach (System.Reflection.PropertyInfo pi1 in term.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in nrterm.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(nrterm, pi1.GetValue(term));
															}
														}
													}
													mlrmo.nrterms.Add(nrterm);
												}
											}
										}
										mos.mlrmodels.Add(mlrmo);
									}
								} else if (fi1.Name == "localmodels") {
									foreach (var localmodel in iMS.localmodels) {
										// LOCAL models in a set take Ns and Nw. Their samples are
										// built from localmodel.Nw, and submodels are always
										// rebuilt.
										Alligator.LOCALModel localmo = new Alligator.LOCALModel(localmodel.Ns, localmodel.Nw);
										foreach (System.Reflection.PropertyInfo pi1 in localmodel.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in localmo.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(localmo, pi1.GetValue(localmodel));
												}
											}
										}
										foreach (System.Reflection.FieldInfo fi2 in localmo.GetType().GetFields()) {
											if (fi2.Name == "samples" && size == 1) {
												foreach (var sample in localmodel.samples) {
													Alligator.PCASample newsample = new Alligator.PCASample(localmodel.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newsample, pi1.GetValue(sample));
															}
														}
													}
													localmo.samples.Add(newsample);
												}
											} else if (fi2.Name == "submodels") {
												foreach (var submodel in localmodel.submodels) {
													Alligator.LOCALSubmodel localsubmo = new Alligator.LOCALSubmodel();
													foreach (System.Reflection.PropertyInfo pi1 in submodel.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in localsubmo.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(localsubmo, pi1.GetValue(submodel));
															}
														}
													}
													localmo.submodels.Add(localsubmo);
												}
											}
										}
										mos.localmodels.Add(localmo);
									}
								} else if (fi1.Name == "svmmodels") {
									foreach (var svmmodel in iMS.svmmodels) {
										// SVM models in a set have samples built from svmmodel.Nw
										// when size is 1, and submodels that are always rebuilt.
										Alligator.SVMModel svmmo = new Alligator.SVMModel(svmmodel.Nw);
										foreach (System.Reflection.PropertyInfo pi1 in svmmodel.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in svmmo.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(svmmo, pi1.GetValue(svmmodel));
												}
											}
										}
										foreach (System.Reflection.FieldInfo fi2 in svmmo.GetType().GetFields()) {
											if (fi2.Name == "samples" && size == 1) {
												foreach (var sample in svmmodel.samples) {
													Alligator.PCASample newsample = new Alligator.PCASample(svmmodel.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newsample, pi1.GetValue(sample));
															}
														}
													}
													svmmo.samples.Add(newsample);
												}
											} else if (fi2.Name == "submodels") {
												foreach (var submodel in svmmodel.submodels) {
													Alligator.SVMSubmodel svmsubmo = new Alligator.SVMSubmodel();
													foreach (System.Reflection.PropertyInfo pi1 in submodel.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in svmsubmo.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(svmsubmo, pi1.GetValue(submodel));
															}
														}
													}
													svmmo.submodels.Add(svmsubmo);
												}
											}
										}
										mos.svmmodels.Add(svmmo);
									}
									//ann
								} else if (fi1.Name == "annmodels") {
									//must be backwards compatible, added later on, so if for loop if annmodels is not null
									if (iMS.annmodels != null) {
										// Only samples are rebuilt for each ANN model; apart from
										// the property copy, no other nested list is carried over.
										foreach (var annmodel in iMS.annmodels) {
											Alligator.ANNModel annmo = new Alligator.ANNModel(annmodel.Nw);
											foreach (System.Reflection.PropertyInfo pi1 in annmodel.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in annmo.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(annmo, pi1.GetValue(annmodel));
													}
												}
											}
											foreach (System.Reflection.FieldInfo fi2 in annmo.GetType().GetFields()) {
												if (fi2.Name == "samples" && size == 1) {
													foreach (var sample in annmodel.samples) {
														Alligator.PCASample newsample = new Alligator.PCASample(annmodel.Nw);
														foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
															foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
																if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																	pi2.SetValue(newsample, pi1.GetValue(sample));
																}
															}
														}
														annmo.samples.Add(newsample);
													}
												}
											}
											mos.annmodels.Add(annmo);
										}
									}


									//mathparser
								} else if (fi1.Name == "calcmodels") {
									// Calc models need no sizing argument and have no nested
									// lists, so the property copy is the whole conversion. This
									// list is iterated without a null check.
									foreach (var calcmodel in iMS.calcmodels) {
										Alligator.CalcModel calcmo = new Alligator.CalcModel();
										foreach (System.Reflection.PropertyInfo pi1 in calcmodel.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in calcmo.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(calcmo, pi1.GetValue(calcmodel));
												}
											}
										}
										mos.calcmodels.Add(calcmo);
									}
									//pca

								} else if (fi1.Name == "pcamodels") {
									// PCA models in a set also carry constituents, which, like
									// samples, are rebuilt only when size is 1. Factors are always
									// rebuilt as PCAFactor of the model's Nw.
									foreach (var pcamodel in iMS.pcamodels) {
										Alligator.PCAModel allpcamodel = new Alligator.PCAModel(pcamodel.Nw);
										foreach (System.Reflection.PropertyInfo pi1 in pcamodel.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in allpcamodel.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(allpcamodel, pi1.GetValue(pcamodel));
												}
											}
										}
										foreach (System.Reflection.FieldInfo fi2 in allpcamodel.GetType().GetFields()) {
											// Both the constituents arm and the samples arm test
											// size, so with any other size only the factors are
											// carried over.
											if (fi2.Name == "constituents" && size == 1) {
												foreach (var constituent in pcamodel.constituents) {
													Alligator.Constituent newcons = new Alligator.Constituent();
													foreach (System.Reflection.PropertyInfo pi1 in constituent.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newcons.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newcons, pi1.GetValue(constituent));
															}
														}
													}
													allpcamodel.constituents.Add(newcons);
												}
											} else if (fi2.Name == "samples" && size == 1) {
												foreach (var sample in pcamodel.samples) {
													Alligator.PCASample newsample = new Alligator.PCASample(pcamodel.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newsample, pi1.GetValue(sample));
															}
														}
													}
													allpcamodel.samples.Add(newsample);
												}
											} else if (fi2.Name == "factors") {
												foreach (var factor in pcamodel.factors) {
													Alligator.PCAFactor newfactor = new Alligator.PCAFactor(pcamodel.Nw);
													foreach (System.Reflection.PropertyInfo pi1 in factor.GetType().GetProperties()) {
														foreach (System.Reflection.PropertyInfo pi2 in newfactor.GetType().GetProperties()) {
															if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																pi2.SetValue(newfactor, pi1.GetValue(factor));
															}
														}
													}
													allpcamodel.factors.Add(newfactor);
												}
											}
										}
										mos.pcamodels.Add(allpcamodel);
									}
								} else if (fi1.Name == "damodels") {
									// damodels is skipped when null, in the same way as annmodels
									// above.
									if (iMS.damodels != null) {
										foreach (var damodel in iMS.damodels) {
											Alligator.DAModel damo = new Alligator.DAModel(damodel.Nw);
											foreach (System.Reflection.PropertyInfo pi1 in damodel.GetType().GetProperties()) {
												foreach (System.Reflection.PropertyInfo pi2 in damo.GetType().GetProperties()) {
													if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
														pi2.SetValue(damo, pi1.GetValue(damodel));
													}
												}
											}
											foreach (System.Reflection.FieldInfo fi2 in damo.GetType().GetFields()) {
												if (fi2.Name == "samples" && size == 1) {
													foreach (var sample in damodel.samples) {
														Alligator.PCASample newsample = new Alligator.PCASample(damodel.Nw);
														foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
															foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
																if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
																	pi2.SetValue(newsample, pi1.GetValue(sample));
																}
															}
														}
														damo.samples.Add(newsample);
													}
												} else if (fi2.Name == "mcs") {
													// mcs is assigned straight from the source model
													// instead of being rebuilt item by item.
													damo.mcs = damodel.mcs;
												} else if (fi2.Name == "l_pca") {
													// l_pca always gets a new list, even when the source
													// has none. The Accord PrincipalComponentAnalysis
													// objects are added to it as they are, not rebuilt.
													damo.l_pca = new System.Collections.Generic.List<Accord.Statistics.Analysis.PrincipalComponentAnalysis>();
													if (damodel.l_pca != null) {
														foreach (var pca in damodel.l_pca) {
															damo.l_pca.Add(pca);
														}
													}
												}
											}
											mos.damodels.Add(damo);
										}
									}
								}
							}
							// The rebuilt set is serialized in one call, and the stream is then
							// rewound so the zip reads it from the start.
							Accord.IO.Serializer.Save(mos, m);
							m.Flush();
							m.Position = 0;
							// Summary rows come from the original set, one section per model list,
							// in the order PLS, MLR, LOCAL, SVM, ANN, calc, PCA, DA. annmodels and
							// damodels are skipped when null; the other lists are iterated
							// directly.
							var tmpmodels = obj as ModelSet;
							foreach (var model in tmpmodels.models) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "PLS, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
							foreach (var model in tmpmodels.mlrmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "MLR, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
							foreach (var model in tmpmodels.localmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "LOCAL, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
							foreach (var model in tmpmodels.svmmodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "SVM, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
							//ann
							if (tmpmodels.annmodels != null) {
								foreach (var model in tmpmodels.annmodels) {
									string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
									string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
									if (license[0] == "" && license[1] == "") {
										license[0] = "free";
										license[1] = "model";
									}
									readme += ""
										+ model.Name + ", "
										+ model.Description + ", "
										+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
										+ "ANN, "
										+ license[0] + "." + license[1] + ", "
										+ license[2] + ","
										+ model.Mn + ", "
										+ owner[0] + "." + owner[1] + "\n";
								}
							}
							//mathparser
							foreach (var model in tmpmodels.calcmodels) {
								// Calc model rows fill only the name, the description and the
								// "Calculated model" label. The creation, license, third-part, Mn
								// and owner columns stay empty, so the row still has the header's
								// eight comma-separated fields.
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ ", "
									+ "Calculated model, "
									+ ", "
									+ ", "
									+ ","
									+ "\n";
							}
							//pca
							foreach (var model in tmpmodels.pcamodels) {
								string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
								string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
								if (license[0] == "" && license[1] == "") {
									license[0] = "free";
									license[1] = "model";
								}
								readme += ""
									+ model.Name + ", "
									+ model.Description + ", "
									+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
									+ "PCA, "
									+ license[0] + "." + license[1] + ", "
									+ license[2] + ","
									+ model.Mn + ", "
									+ owner[0] + "." + owner[1] + "\n";
							}
							if (tmpmodels.damodels != null) {
								foreach (var model in tmpmodels.damodels) {
									string[] license = Encryption.SimpleDecrypt(model.key, auth, auth).Split(new char[] { '.' });
									string[] owner = Encryption.SimpleDecrypt(model.Owner, auth, auth).Split(new char[] { '.' });
									if (license[0] == "" && license[1] == "") {
										license[0] = "free";
										license[1] = "model";
									}
									readme += ""
										+ model.Name + ", "
										+ model.Description + ", "
										+ string.Format("{0:yyyyMMdd-HHmmss}", model.Created) + ", "
										+ "PLS, "
										+ license[0] + "." + license[1] + ", "
										+ license[2] + ","
										+ model.Mn + ", "
										+ owner[0] + "." + owner[1] + "\n";
								}
							}
						} else if (filename.ToLower().EndsWith(".spectra-enc")) {
							// The spectra export replaces the CSV header with one descriptive
							// line, so info holds no model rows.
							readme = "encryted database for LOCAL\n";
							Serie spectra = obj as Serie;
							Alligator.Serie spec = new Alligator.Serie();
							System.Type t = spec.GetType();
							// The Serie's properties are copied first, then its samples and
							// constituents lists are rebuilt.
							foreach (System.Reflection.PropertyInfo pi1 in spectra.GetType().GetProperties()) {
									foreach (System.Reflection.PropertyInfo pi2 in spec.GetType().GetProperties()) {
										if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
											pi2.SetValue(spec, pi1.GetValue(spectra));
										}
									}
							}
							// This scan reads fields from the source Serie's type rather than from
							// the new Alligator.Serie, so the source type decides which lists are
							// rebuilt.
							foreach (System.Reflection.FieldInfo fi1 in spectra.GetType().GetFields()) {
								if (fi1.Name == "samples" && size == 1) {
									foreach (var sample in spectra.samples) {
										// Each Alligator.Sample is constructed from the series' Nc
										// and Nw.
										Alligator.Sample newsample = new Alligator.Sample(spectra.Nc, spectra.Nw);
										foreach (System.Reflection.PropertyInfo pi1 in sample.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in newsample.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(newsample, pi1.GetValue(sample));
												}
											}
										}
										spec.samples.Add(newsample);
									}
								} else if (fi1.Name == "constituents") {
									// Constituents are always rebuilt, whatever the value of size.
									foreach (var cons in spectra.constituents) {
										Alligator.Constituent newcons = new Alligator.Constituent();
										foreach (System.Reflection.PropertyInfo pi1 in cons.GetType().GetProperties()) {
											foreach (System.Reflection.PropertyInfo pi2 in newcons.GetType().GetProperties()) {
												if (pi2.Name == pi1.Name && pi2.CanWrite && pi1.CanRead) {
													pi2.SetValue(newcons, pi1.GetValue(cons));
												}
											}
										}
										spec.constituents.Add(newcons);
									}
								}
							}
							// Here a single Serie object, not a collection, is serialized into m,
							// and the stream is rewound for the zip.
							Accord.IO.Serializer.Save(spec, m);
							m.Flush();
							m.Position = 0;
						}

						// create zip file with two entries
						Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();
						// DotNetZip writes its status messages to the console while the archive is
						// saved.
						zip.StatusMessageTextWriter = System.Console.Out;
						// The payload entry's name is the lower-cased text after the last period,
						// minus the four characters of "-enc". For "set.plsmodels-enc" (17
						// characters, last period at index 3) the start is 4 and the length is 17
						// - 3 - 5 = 9, giving "plsmodels". With no period at all, LastIndexOf
						// returns -1 and the name is the whole lower-cased path without "-enc".
						Ionic.Zip.ZipEntry ze = zip.AddEntry(filename.ToLower().Substring(
							filename.ToLower().LastIndexOf(".") + 1,
							filename.ToLower().Length - filename.ToLower().LastIndexOf(".") - 5), m);
						// Only the payload entry gets a password, obtained by passing a fixed
						// string literal through Encryption.SimpleDecrypt with auth, together with
						// WinZip AES-256 encryption.
						ze.Password = Encryption.SimpleDecrypt("dgI81FYqEHIbqNSpil/k6LQUFSgEYg3blO0uN8dw/BM3kFXWH4qOJYcztm8Bx7JyunU5g0zC2MTsCW3E8ct7zZ==", auth, auth);
						ze.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
						// The info entry holds the readme text and gets no password of its own, so
						// the summary can be read without the payload's password.
						Ionic.Zip.ZipEntry readmeEntryZip = zip.AddEntry("info", readme);
						// The archive comment repeats the readme, prefixed with the version field
						// and the current local time formatted as yyyyMMdd-HHmmss.
						zip.Comment = "Created by Alligator version " + version + " on " + string.Format("{0:yyyyMMdd-HHmmss}", System.DateTime.Now) + "\n" + readme;
						// save the file
						zip.Save(filename);
					} catch (System.Exception e) {
						// A failure anywhere in the "-enc" path is written to the error log with
						// its stack trace, echoed to the console and shown in a dialog. Nothing is
						// rethrown, so the method returns normally.
						string message = e.Message + "\n\n" + e.StackTrace.ToString();
						WriteErrorLog(message);
						System.Console.Out.WriteLine(e.Message);
						System.Console.Out.WriteLine(e.StackTrace);
						System.Windows.MessageBox
							.Show(e.Message + "\n\n" + e.StackTrace, "Error");
					}
				} else if (filename.ToLower().EndsWith(".alligator")) {
					// Accord's serializer first writes to the file name plus ".res", and that file
					// is then copied over the target with overwrite enabled. The ".res" file is
					// left beside the target.
					Accord.IO.Serializer.Save(obj, filename + ".res");
					System.IO.File.Copy(filename + ".res", filename, true);
				} else {
					// Any other ending gets plain XML of obj's runtime type; FileMode.Create
					// replaces an existing file of the same name.
					System.Xml.Serialization.XmlSerializer x = 
						new System.Xml.Serialization.XmlSerializer(obj.GetType());
					System.IO.FileStream fs;
					fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
					x.Serialize(fs, obj);
					fs.Flush();
					fs.Position = 0;
					fs.Close();
				}
			} catch (System.Exception e) {
				// Errors from the gzip, ".alligator" and plain XML paths reach this handler. The
				// stack trace goes to the console and a dialog shows the message, but nothing goes
				// to the error log and the exception is not rethrown.
				System.Console.Out.WriteLine(e.StackTrace);
				System.Windows.MessageBox
					.Show(e.Message + "\n\n" + e.StackTrace, "Error");
			}
		}
    }
}

#pragma warning restore 1591
