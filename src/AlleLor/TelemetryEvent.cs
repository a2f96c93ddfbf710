/*
 * Holds one analytics event: a type string fixed at construction and a string-to-string parameter
 * map that Analytics.SendTelemetryEvent walks through the Parameters wrapper.
 */
using System.Collections.Generic;
using System.Collections;

namespace AlleLor
{
    public class TelemetryEvent
    {
        public string EventType{get; private set;}

        private Dictionary<string, string> m_parameters;

        public TelemetryEvent(string eventType)
        {
            EventType = eventType;
            m_parameters = new Dictionary<string, string>();
        }

        public void AddParameter(string key, string value)
        {
            // Null values are skipped without error, so callers can pass optional data unchecked;
            // a repeated key makes Dictionary.Add throw rather than overwrite.
            if (value != null)
            {
                m_parameters.Add(key, value);
            }
        }

        public ParametersIterator Parameters
        {
            get
            {
                // Each call wraps the live dictionary rather than a copy, so adding a parameter
                // while enumerating makes the enumerator throw.
                return new ParametersIterator(m_parameters);
            }
        }

        public class ParametersIterator : IEnumerable
        {
            //  The data 
            private readonly Dictionary<string, string> m_parameters;


            public ParametersIterator(Dictionary<string, string> parameters) 
            {
                m_parameters = parameters;
            }


            //  IEnumerator implementation for ParametersIterator object
            public IEnumerator GetEnumerator()
            {
                return m_parameters.GetEnumerator();
            }
        }
    }
}
