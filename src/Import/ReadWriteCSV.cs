using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using log4net;


namespace dravavio.Import {
    /// <summary>
    /// Reads comma-separated text one physical line at a time, so a quoted field cannot span lines.
    /// </summary>
    public class ReadWriteCSV {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
                                                    ( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        // Represents one line in a CSV file.
        public class CsvRow : List<string> {
            /// <summary>
            /// The raw line as read, before splitting.
            /// </summary>
            public string LineText { get; set; }
        }//CsvRow

        // Reads rows from CSV files.
        public class CsvFileReader : StreamReader {
            public CsvFileReader( Stream stream )
                : base( stream ) {
            }

            public CsvFileReader( string filename )
                : base( filename ) {
            }

            /// <summary>
            /// Reads a row of data from a CSV file
            /// </summary>
            public bool ReadRow( CsvRow row ) {
                // ReadLine returns null at end of stream. Blank lines are skipped, so only the end
                // of the file stops the reading loop.
                row.LineText = ReadLine();
                while ( row.LineText == "" )
                    row.LineText = ReadLine();
                if ( String.IsNullOrEmpty( row.LineText ) )
                    return false;

                int pos = 0;
                // Counts fields parsed so far. It indexes into the row, which may still hold
                // values from a previous call.
                int rows = 0;

                while ( pos < row.LineText.Length ) {
                    string value;

                    // Special handling for quoted field
                    if ( row.LineText[pos] == '"' ) {
                        // Skip initial quote
                        pos++;

                        // Parse quoted value
                        int start = pos;
                        // A doubled quote is stepped over as a pair. A single quote ends the
                        // value.
                        while ( pos < row.LineText.Length ) {
                            // Test for quote character
                            if ( row.LineText[pos] == '"' ) {
                                // Found one
                                pos++;

                                // If two quotes together, keep one
                                // Otherwise, indicates end of value
                                if ( pos >= row.LineText.Length || row.LineText[pos] != '"' ) {
                                    // Steps back so pos sits on the closing quote and Substring
                                    // leaves it out.
                                    pos--;
                                    break;
                                }
                            }
                            pos++;
                        }
                        // For "a""b",c the raw slice is a""b and the stored value is a"b.
                        value = row.LineText.Substring( start, pos - start );
                        value = value.Replace( "\"\"", "\"" );
                    }
                    else {
                        // Parse unquoted value
                        int start = pos;
                        // An unquoted field runs up to the next comma. Any quotes inside it are
                        // kept as they are.
                        while ( pos < row.LineText.Length && row.LineText[pos] != ',' )
                            pos++;
                        value = row.LineText.Substring( start, pos - start );
                    }

                    // Add field to list
                    if ( rows < row.Count )
                        row[rows] = value;
                    else
                        row.Add( value );
                    // Entries already in the row are overwritten before new ones are added, so one
                    // CsvRow can be reused for every line.
                    rows++;

                    // Eat up to and including next comma
                    while ( pos < row.LineText.Length && row.LineText[pos] != ',' )
                        pos++;
                    // Skips the comma. For "a," the loop ends after "a", so a trailing empty field
                    // is not added.
                    if ( pos < row.LineText.Length )
                        pos++;
                }//while

                // Delete any unused items
                while ( row.Count > rows )
                    row.RemoveAt( rows );

                // Return true if any columns read
                return ( row.Count > 0 );
            }//ReadRow
        }//CsvFileReader
    }
}//ReadWriteCSV
